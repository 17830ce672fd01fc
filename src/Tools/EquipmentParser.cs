/*
 * A layout tool that spawns a unit prefab picked in a dropdown, dresses it with weapon and shield
 * sprites and an armor skin, and saves each sprite's local transform to a JSON file. Start reads
 * that file into json, LoadItemSprite applies stored entries, and DumpPositions writes the current
 * transforms back through DumpItem and overwrites the whole file. Entries are keyed by item name
 * plus unit prefab name, so the same item can sit differently on each unit. Every public method
 * except SpawnUnit reads unit, so SpawnUnit must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using SimpleJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Tools
{
	public class EquipmentParser : MonoBehaviour
	{
		public Dropdown charactersList;
		public Dropdown weaponsList;
		public Dropdown shieldsList;
		public Dropdown armorsList;
		public TMP_Text statusLabel;
		
		private UnitViewSpine unit;
		/// <summary>
		/// The whole config lives here, shared across units. It is read once in Start, edited in
		/// memory by DumpItem and saved in full only by DumpPositions.
		/// </summary>
		private JsonObject json;
		
		
		/// <summary>
		/// Short field names inside each item entry. DumpItem writes them and LoadItemSprite reads
		/// the same keys back.
		/// </summary>
		private const string k_posX = "p_x";
		private const string k_posY = "p_y";
		private const string k_rotZ = "r_z";
		private const string k_scaleX = "s_x";
		private const string k_scaleY = "s_y";
		private const string k_scaleZ = "s_z";
        

		private void Start()
		{
			try
			{
				json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(System.IO.File.ReadAllText(GameConfig.LocalEquipmentConfigPath));
			}
			catch (Exception e)
			{
				Debug.Log("error loading config:\n" + e);
				// On any read or parse failure the tool starts from an empty config, so items keep
				// their prefab transforms until dumped.
				json = new JsonObject();
			}
			
			charactersList.value = 0;
		}
		
		public void SpawnUnit()
		{
			// The dropdown caption must equal a prefab name under Resources/Prefabs/Units; an
			// unknown name loads nothing to instantiate.
			GameObject go = Instantiate(Resources.Load<UnitViewSpine>(GameConfig.UnitsPrefabsPath + charactersList.captionText.text).gameObject, transform.parent);
			go.transform.position = Vector3.zero;
			unit = go.GetComponent<UnitViewSpine>();
			// Must be set before the sprite loads below, because GenerateJsonKey builds keys from
			// PrefabName.
			unit.PrefabName = charactersList.captionText.text;
			
			// Weapon and shield reset to the first entry for each new unit; the armor dropdown
			// keeps its current selection.
			weaponsList.value = 0;
			shieldsList.value = 0;
			
			LoadItemSprite(unit.spriteWeapon, weaponsList.captionText.text);
			LoadItemSprite(unit.spriteShield, shieldsList.captionText.text);
			unit.animator.skeleton.SetSkin(armorsList.captionText.text);
		}
		
		private void LoadItemSprite(SpriteRenderer target, string name)
		{
			target.sprite = Resources.Load<Sprite>(GameConfig.EquipmentSpritesPath + name);
			
			string jsonKey = GenerateJsonKey(name);

			// With no stored entry the renderer keeps its current transform, so only the sprite
			// changes.
			if (json.ContainsKey(jsonKey))
			{
				JsonObject jo = (JsonObject)json[jsonKey];
				
				target.transform.localPosition = new Vector3(jo.Get<float>(k_posX), jo.Get<float>(k_posY), 0f);
				// Only Z rotation is stored, so any X or Y rotation is reset to zero here.
				target.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, jo.Get<float>(k_rotZ)));
				target.transform.localScale = new Vector3(jo.Get<float>(k_scaleX), jo.Get<float>(k_scaleY), jo.Get<float>(k_scaleZ));
			}
		}
		
		private void LoadSkin(string name)
		{
			unit.animator.skeleton.SetSkin(name);
			// Resetting to the setup pose and reapplying the animation state refreshes the
			// skeleton under the new skin.
			unit.animator.skeleton.SetToSetupPose();
			unit.animator.state.Apply(unit.animator.skeleton);
		}
		
		public void DestroyUnit()
		{
			Object.Destroy(unit.gameObject);
			unit = null;
		}

		public void PlayAttackAnimation(bool special)
		{
			if (special)
				unit.PlayAttackSpecialAnimation(null, 0f);
			else
				unit.PlayAttackNormalAnimation(null, 0f);
		}
		
		public void PlayIdleAnimation()
		{
			unit.PlayIdleAnimation();
		}
		
		public void StopAnimations()
		{
			unit.animator.state.ClearTracks();
			unit.animator.skeleton.SetToSetupPose();
		}
		
		public void FlipUnit()
		{
			unit.FlipView();
		}

		public void DumpPositions()
		{
			bool success = true;
			
			try {
				// Flip and animation are cleared first so the dump is taken from the unflipped
				// setup pose.
				unit.animator.skeleton.FlipX = false;
				StopAnimations();			
				DumpItem(weaponsList.captionText.text, unit.spriteWeapon.gameObject.transform);
				DumpItem(shieldsList.captionText.text, unit.spriteShield.gameObject.transform);
				// The file is rewritten from the in-memory json, which keeps entries of other
				// units and items loaded at Start.
				System.IO.File.WriteAllText(GameConfig.LocalEquipmentConfigPath, json.ToString());
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				success = false;
			}

			this.statusLabel.text = success ? "config updated" : "error";
			this.statusLabel.color = success ? Color.green : Color.red;
			this.statusLabel.alpha = 0f;
			// The label fades in over 0.25 s, then, after a 0.5 s delay, fades out over 0.25 s.
			this.statusLabel.DOFade(1f, 0.25f).OnComplete(() => 
			{
				this.statusLabel.DOFade(0f, 0.25f).SetDelay(0.5f);
			});
		}
		
		private void DumpItem(string itemName, Transform item)
		{
			string key = GenerateJsonKey(itemName);
			
			// Removing first lets Add reuse the key, so dumping again replaces the old entry.
			if (json.ContainsKey(key))
				json.Remove(key);
			
			JsonObject config = new JsonObject();
			config.Add(k_posX, item.localPosition.x);
			config.Add(k_posY, item.localPosition.y);
			// localEulerAngles.z lies in 0 to 360, so a tilt of -30 is stored as 330;
			// Quaternion.Euler gives the same rotation on load.
			config.Add(k_rotZ, item.localEulerAngles.z);
			config.Add(k_scaleX, item.localScale.x);
			config.Add(k_scaleY, item.localScale.y);
			config.Add(k_scaleZ, item.localScale.z);
			json.Add(key, config);
		}
		
		private string GenerateJsonKey(string name)
		{
			// For example, item "axe" on prefab "hero" gives "axe_hero".
			return name + "_" + unit.PrefabName;
		}

		public void OnItemChanged(Dropdown target)
		{
			// The sender dropdown is matched by reference; anything other than the weapon or
			// shield list is treated as the armor list.
			if (target == weaponsList)
			{
				LoadItemSprite(unit.spriteWeapon, weaponsList.captionText.text);
				return;
			}
			
			if (target == shieldsList)
			{
				LoadItemSprite(unit.spriteShield, shieldsList.captionText.text);
				return;
			}
			
			//target is armors list
			LoadSkin(armorsList.captionText.text);
		}
	}
}
