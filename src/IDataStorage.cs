/// <summary>
/// A balance storage that DataStorageManager can reset.
/// </summary>
public interface IDataStorage
{
    void Init(SimpleJson.JsonArray json);

    string GetDeployFileName();

    void Reset();
}
