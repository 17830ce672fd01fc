/*
 * Lazily created singleton storage bound to the "characters" table, with no lookups beyond those
 * inherited from BaseDataStorage.
 */
using UnityEngine;

public class CharactersDataStorage : BaseDataStorage<CharacterData>
{
    private static CharactersDataStorage instance = null;

    private CharactersDataStorage() : base("characters")
    {

    }

    public static CharactersDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new CharactersDataStorage();
            }
            return instance;
        }
    }
}
