/// <summary>
/// One row of a balance storage; Init returns false to skip the row.
/// </summary>
public interface IDataStorageObject
{
    bool Init(SimpleJson.JsonObject json);

    int GetId();
}
