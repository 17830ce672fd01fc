/// <summary>
/// The game's scenes; each value's name is the scene's name.
/// </summary>
public enum SceneType
{
	SceneLoader,
	CreateCharacter,
	Camp,
	Battle
}
