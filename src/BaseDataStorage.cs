/*
 * Base class for a keyed table of config records. The constructor registers the storage with
 * DataStorageManager. Init fills a dictionary from a JSON array once, and subclasses react through
 * two hooks.
 */
using System.Collections.Generic;
using System.Linq;

public abstract class BaseDataStorage<T> : IDataStorage where T : IDataStorageObject, new()
{
    protected Dictionary<int, T> data = new Dictionary<int, T>();
    string deployName;
    bool inited;

    protected BaseDataStorage(string deployName)
    {
        this.deployName = deployName;
        DataStorageManager.Instance.AddStorage(this);
    }

    public void Init(SimpleJson.JsonArray json)
    {
        // Repeat calls are ignored until Reset clears both the data and this flag.
        if (inited) {
            return;
        }
        for (int i = 0; i < json.Count; i++) {
            T itemInfo = new T();
            if (itemInfo.Init((SimpleJson.JsonObject)json[i])) {
                // Records whose Init returns false are skipped, and Dictionary.Add throws if a
                // second record has an id already stored.
                data.Add(itemInfo.GetId(), itemInfo);
                DataObjectReaded(itemInfo);
            }   
        }
        inited = true;
        InitCompleted();
    }

    public string GetDeployFileName()
    {
        return deployName;
    }

    public T GetById(int id)
    {
        T result;
        data.TryGetValue(id, out result);
        return result;
    }

    public List<T> GetData()
    {
        return data.Values.ToList();
    }

    public virtual void Reset()
    {
        data.Clear();
        inited = false;
    }

    protected virtual void DataObjectReaded(T obj)
    {

    }

    protected virtual void InitCompleted()
    {

    }
}
