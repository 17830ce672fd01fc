/*
 * Keeps one inactive template per prefab name for units and battle effects, loaded from Resources,
 * plus a growing list of info texts. The Get methods hand out the template while it is inactive
 * and a fresh clone once it is active, reset that object, and leave activating it to the caller. A
 * returned object is deactivated and reparented, and any clone is destroyed, so only templates
 * stay pooled. Effects come back by themselves through BattleFX.OnEffectCompleted while this
 * component is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabsPool : MonoBehaviour
{
    /// <summary>
    /// Each value is the template for its name, and returned instances are matched against it by
    /// instance ID.
    /// </summary>
    private Dictionary<string, UnitView> units = new Dictionary<string, UnitView>();
    private Dictionary<string, BattleFX> vFx = new Dictionary<string, BattleFX>();

    private const string _textPrefabName = "CoolInfoText";
    private const int _textPoolStartAmount = 5;
    private List<GameObject> textsPool = new List<GameObject>();

    private void OnEnable()
    {
        BattleFX.OnEffectCompleted += ReturnFxToPool;
    }

    private void OnDisable()
    {
        BattleFX.OnEffectCompleted -= ReturnFxToPool;
    }

    public void LoadUnit(string prefabName)
    {
        if (!units.ContainsKey(prefabName))
        {
            // A missing resource registers nothing, so a later GetUnit with that name throws.
            var prefab = Resources.Load<UnitView>(GameConfig.UnitsPrefabsPath + prefabName);
            if (prefab == null) return;
            // With worldPositionStays true, the template is parented under the pool but keeps the
            // prefab's world placement.
            var obj = Instantiate(prefab.gameObject, transform, true);

            obj.SetActive(false);

            var unit = obj.GetComponent<UnitView>();
            unit.PrefabName = prefabName;
            units.Add(prefabName, unit);
        }
    }

    public UnitView GetUnit(string prefabName)
    {
        // This throws KeyNotFoundException when LoadUnit has not registered the name, for example
        // because its resource failed to load.
        var unit = units[prefabName];

        // An active template is already in use, so a clone is made; an inactive template is handed
        // out as it is.
        if (unit.gameObject.activeSelf)
        {
            var obj = Instantiate(unit.gameObject, transform, true);
            obj.SetActive(false);

            unit = obj.GetComponent<UnitView>();
            unit.PrefabName = prefabName;
        }
        unit.ResetUnit();
        return unit;
    }

    public void ReturnToPool(UnitView unit)
    {
        unit.gameObject.SetActive(false);
        unit.transform.SetParent(transform);

        // Only the template survives a return: if the template and two clones are out, returning
        // all three leaves one object.
        if (unit.GetInstanceID() != units[unit.PrefabName].GetInstanceID())
            Destroy(unit.gameObject);
    }

    public void LoadFx(string prefabName)
    {
        if (!vFx.ContainsKey(prefabName))
        {
            // Effects load from a fixed Resources folder, while units use GameConfig's path.
            BattleFX effectObj = Resources.Load<BattleFX>("FX/Prefab_Battle/" + prefabName);
            if (effectObj == null) return;

            var obj = Instantiate(effectObj.gameObject, transform, true);
            obj.SetActive(false);

            var fx = obj.GetComponent<BattleFX>();
            fx.PrefabName = prefabName;
            vFx.Add(prefabName, fx);
        }
    }

    public BattleFX GetFx(string prefabName)
    {
        // An unknown name returns null here, whereas GetUnit throws.
        if (!vFx.ContainsKey(prefabName)) return null;

        var fx = vFx[prefabName];
        // Unity's overloaded null check also catches a template that has been destroyed.
        if (fx == null) return null;

        if (fx.gameObject.activeSelf)
        {
            var obj = Instantiate(fx.gameObject, transform, true);
            obj.SetActive(false);

            fx = obj.GetComponent<BattleFX>();
            fx.PrefabName = prefabName;
        }
        fx.Reset();
        return fx;
    }

    private void ReturnFxToPool(BattleFX fx)
    {
        // Effects that have no PrefabName, or a name this pool does not know, are left alone.
        if (fx.PrefabName == null || !vFx.ContainsKey(fx.PrefabName)) return;

        fx.gameObject.SetActive(false);
        fx.transform.SetParent(transform);

        if (fx.GetInstanceID() != vFx[fx.PrefabName].GetInstanceID())
            Destroy(fx.gameObject);
    }

    public void LoadTextPool(Transform parent)
    {
        // Each call adds five more texts, and they are parented to the given transform, not to the
        // pool.
        InfoTextImg textObj = Resources.Load<InfoTextImg>("Prefabs/GUI/Battle/" + _textPrefabName);
        for (int i = 0; i < _textPoolStartAmount; i++)
        {
            var obj = Instantiate(textObj.gameObject, parent);
            obj.SetActive(false);
            textsPool.Add(obj);
        }
    }

    public GameObject GetText(string text, Color color, Transform parent, AudioClip audioToPlay = null)
    {
        for (int i = 0; i < textsPool.Count; i++)
        {
            // A text is free only when it is inactive and not flagged inUse; the flag covers a
            // text that was handed out but not yet activated.
            if (!textsPool[i].activeInHierarchy && !textsPool[i].GetComponent<InfoTextImg>().inUse)
            {
              
                var infoTextImage = textsPool[i].GetComponent<InfoTextImg>();
                infoTextImage.inUse = true;
                
                textsPool[i].transform.SetParent(parent);

                infoTextImage.Reset();
                infoTextImage.msg.color = color;
                infoTextImage.msg.text = text;
                infoTextImage.audioClip = audioToPlay;
                    
                return textsPool[i];
            }
        }

        // The pool grows by one when every text is busy; the new text is claimed like a pooled one.
        InfoTextImg textObj = Resources.Load<InfoTextImg>("Prefabs/GUI/Battle/" + _textPrefabName);
        var newText = Instantiate(textObj.gameObject, parent);
        newText.SetActive(false);
        newText.GetComponent<InfoTextImg>().inUse = true;
        newText.GetComponent<InfoTextImg>().msg.color = color;
        newText.GetComponent<InfoTextImg>().msg.text = text;
        newText.GetComponent<InfoTextImg>().audioClip = audioToPlay;

        textsPool.Add(newText);
        return newText;
    }
}
