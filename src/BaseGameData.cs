using SimpleJson;

/// <summary>
/// Game system data class (balance root).
/// </summary>
public abstract class BaseGameData
{
	public readonly string deployName;

	/// <summary>
	/// deployName is the name this balance section is loaded under.
	/// </summary>
	public BaseGameData(string deployName)
	{
		this.deployName = deployName;
	}

	public abstract void Init(JsonArray data);
}
