using System;
using System.IO;
using SimpleJson;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The equipment positions tool, from its scene, spawns a unit and dumps the item positions to
    /// Assets/ResourcesLocal/config_equipment.json under the working folder (the Unity project root).
    /// </summary>
    [Collection("Engine")]
    public class ToolsTests
    {
        [Fact]
        public void EquipmentToolSpawnsAUnitAndDumpsItsItemPositions()
        {
            EngineLoop.Reset();
            string cwd = Directory.GetCurrentDirectory(), project = Path.Combine(Path.GetTempPath(), "eqtool-" + Guid.NewGuid().ToString("N"));
            string config = Path.Combine(project, "Assets", "ResourcesLocal", "config_equipment.json");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "config_equipment.json"), config);
            Directory.SetCurrentDirectory(project);
            try
            {
                GameScenes.Register();
                SceneManager.LoadScene("EquipmentTool");
                EngineLoop.Step(); // the tool's scene; Start reads the config
                var tool = UnityEngine.Object.FindObjectOfType<Tools.EquipmentParser>();
                tool.SpawnUnit(); // the first unit, weapon, shield and armour in the dropdowns
                var unit = UnityEngine.Object.FindObjectOfType<UnitViewSpine>();
                Assert.Equal("hero_male", unit.PrefabName);
                Assert.Equal("robe_01", unit.GetComponent<SkeletonAnimation>().skeleton.Skin);
                Assert.Equal(new Vector3(0.4f, 0.6f, 0), unit.spriteWeapon.transform.localPosition); // the saved placement
                Assert.Same(Resources.Load<Sprite>("Sprites/Items/sword_01"), unit.spriteWeapon.sprite);
                tool.weaponsList.value = 1; // the dagger, picked in its dropdown
                Assert.Same(Resources.Load<Sprite>("Sprites/Items/dagger_01"), unit.spriteWeapon.sprite);
                EngineLoop.Step(5);
                Assert.DoesNotContain(Debug.logged, l => l.Contains("Exception"));

                unit.spriteWeapon.transform.localPosition = new Vector3(0.5f, 0.7f, 0); // moved in the editor
                tool.DumpPositions();
                Assert.Equal("config updated", tool.statusLabel.text);
                Assert.Equal(0f, tool.statusLabel.alpha); // the status fades in
                EngineLoop.Step(20);
                Assert.True(tool.statusLabel.alpha > 0.5f);
                var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(File.ReadAllText(config));
                var dagger = (JsonObject)json["dagger_01_hero_male"];
                Assert.Equal(0.5f, dagger.Get<float>("p_x"), 3);
                Assert.Equal(0.7f, dagger.Get<float>("p_y"), 3);
                Assert.Equal(340f, dagger.Get<float>("r_z"), 3); // the saved -20 degrees, as Unity reports it
                Assert.True(json.ContainsKey("sword_01_hero_male") && json.ContainsKey("dagger_01_hero_female")); // the other entries stay
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(project, true);
            }
        }
    }
}
