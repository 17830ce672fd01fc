/*
 * Keeps one shared holder, made on the first read of Instance, whose clip fields each load once
 * from a Resources path under Sounds/; a clip with no asset there stays null.
 */
using UnityEngine;

/// <summary>
/// Shared sound clips, loaded from Resources/Sounds.
/// </summary>
public class SoundsConfig
{
    private static SoundsConfig instance;

    public static SoundsConfig Instance
    {
        get { return instance ?? (instance = new SoundsConfig()); }
    }

    public AudioClip uiOpenDialog = Load("uiOpenDialog");
    public AudioClip buildingUpgradeStarted = Load("buildingUpgradeStarted");
    public AudioClip buildingUpgradeEnded = Load("buildingUpgradeEnded");

    private static AudioClip Load(string name)
    {
        return Resources.Load<AudioClip>("Sounds/" + name);
    }
}
