using UnityEngine.SceneManagement;

/// <summary>
/// The scenes of the build, as Unity's build settings list them: what each holds at its root. The layouts
/// (src/Scenes) hold what the scene and its prefabs hold beyond what the engine's wiring makes up.
/// The host (the example, the tests) registers these and nothing else.
/// </summary>
public static class GameScenes
{
    public static void Register()
    {
        SceneManager.RegisterScene(SceneType.SceneLoader.ToString(), typeof(SceneLoader), typeof(UIManagerBase), typeof(BaseDialogsLayout));
        SceneManager.RegisterScene(SceneType.CreateCharacter.ToString(), typeof(CreateCharacterScene), typeof(UIManagerBase), typeof(CreateCharacterLayout), typeof(BaseDialogsLayout));
        SceneManager.RegisterScene(SceneType.Camp.ToString(), typeof(CampLayout), typeof(BaseDialogsLayout));
        SceneManager.RegisterScene(SceneType.Battle.ToString(), typeof(UIManager), typeof(UIManagerBase), typeof(BattleLayout), typeof(BaseDialogsLayout));
        SceneManager.RegisterScene("EquipmentTool", typeof(EquipmentToolLayout)); // the equipment positions tool's scene (editor only)
    }
}
