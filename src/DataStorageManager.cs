/*
 * Singleton registry of IDataStorage objects. ResetAll calls Reset on every registered storage, in
 * the order they were added through AddStorage.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataStorageManager
{
    private static DataStorageManager instance = null;

    private List<IDataStorage> dataStorages = new List<IDataStorage>();

    private DataStorageManager()
    {
        
    }

    public static DataStorageManager Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new DataStorageManager();
            }
            return instance;
        }
    }

    public void ResetAll()
    {
        for(int i = 0; i < dataStorages.Count; i++)
        {
            dataStorages[i].Reset();
        }
    }


    /// <summary>
    /// Duplicates are not checked, so a storage added twice is reset twice.
    /// </summary>
    public void AddStorage(IDataStorage storage)
    {
        dataStorages.Add(storage);
    }
}
