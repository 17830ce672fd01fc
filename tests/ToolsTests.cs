using System;
using System.IO;
using SimpleJson;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Issue 14 job 5: the equipment positions tool spawns a unit and dumps the item positions to
    /// Assets/ResourcesLocal/config_equipment.json under the working folder (the Unity project root).
    /// </summary>
    [Collection("Engine")]
    public class ToolsTests
    {
        static Dropdown Pick(Dropdown list, string option)
        {
            list.options.Add(new Dropdown.OptionData(option));
            list.value = 0;
            return list;
        }

        [Fact]
        public void EquipmentToolSpawnsAUnitAndDumpsItsItemPositions()
        {
            EngineLoop.Reset();
            string cwd = Directory.GetCurrentDirectory(), project = Path.Combine(Path.GetTempPath(), "eqtool-" + Guid.NewGuid().ToString("N"));
            string config = Path.Combine(project, "Assets", "ResourcesLocal", "config_equipment.json");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "config_equipment.json"), config);
            // the unit prefab: a Spine view on a skeleton with its attack animation
            var prefab = Resources.Load<UnitViewSpine>("Prefabs/Units/hero_male").gameObject.AddComponent<SkeletonAnimation>();
            prefab.skeletonJSON = new TextAsset("{\"animations\":{\"Attack\":{}}}");
            Directory.SetCurrentDirectory(project);
            try
            {
                var tool = new GameObject("tool").AddComponent<Tools.EquipmentParser>();
                Pick(tool.charactersList, "hero_male");
                Pick(tool.weaponsList, "sword_01");
                Pick(tool.shieldsList, "shield_01");
                Pick(tool.armorsList, "knight");
                EngineLoop.Step(); // Start reads the config
                tool.SpawnUnit();
                var unit = UnityEngine.Object.FindObjectOfType<UnitViewSpine>();
                Assert.Equal("hero_male", unit.PrefabName);
                Assert.Equal(new Vector3(0.4f, 0.6f, 0), unit.spriteWeapon.transform.localPosition); // the saved placement
                Assert.Same(Resources.Load<Sprite>("Sprites/Items/sword_01"), unit.spriteWeapon.sprite);
                EngineLoop.Step(5);
                Assert.DoesNotContain(Debug.logged, l => l.Contains("Exception"));

                unit.spriteWeapon.transform.localPosition = new Vector3(0.5f, 0.7f, 0); // moved in the editor
                tool.DumpPositions();
                Assert.Equal("config updated", tool.statusLabel.text);
                var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(File.ReadAllText(config));
                var sword = (JsonObject)json["sword_01_hero_male"];
                Assert.Equal(0.5f, sword.Get<float>("p_x"), 3);
                Assert.Equal(0.7f, sword.Get<float>("p_y"), 3);
                Assert.Equal(340f, sword.Get<float>("r_z"), 3); // the saved -20 degrees, as Unity reports it
                Assert.True(json.ContainsKey("shield_01_hero_male") && json.ContainsKey("sword_01_hero_female")); // the other entries stay
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(project, true);
            }
        }
    }
}
