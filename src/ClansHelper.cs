/// <summary>Small helpers for the clan screens.</summary>
public static class ClansHelper
{
    /// <summary>Maps the "code" of a clan 400 reply to its ErrorTypes; an unknown code gives Undefined.</summary>
    public static ErrorTypes GetErrorType(int code)
    {
        return System.Enum.IsDefined(typeof(ErrorTypes), code) ? (ErrorTypes)code : ErrorTypes.Undefined;
    }

    public static MemberEntry CreateMember(int id, string name, Ranks rank, int honor)
    {
        return new MemberEntry { id = id, stringId = id.ToString(), name = name, rank = rank, honor = honor };
    }
}
