/// <summary>
/// Two values for a user's sex: Male is 0, Female is 1.
/// </summary>
public enum UserSex { Male, Female }
