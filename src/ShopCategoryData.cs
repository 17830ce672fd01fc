/*
 * Shop category entry that loads only when its isEnabled flag is true.
 */
using SimpleJson;

public class ShopCategoryData : IDataStorageObject
{
	private int id;

	public string name { get; private set; }

	public int order { get; private set; }

	public bool IsEnabled { get; private set; }

	public bool Init(JsonObject data)
	{
		IsEnabled = data.Get<bool>("isEnabled");
		if (!IsEnabled)
		{
			// Returns before id, name and order are read, so a disabled category keeps id 0.
			return false;
		}
		id = data.Get<int>("id");
		name = data.Get<string>("name");
		order = data.Get<int>("order");
		return true;
	}

	public int GetId()
	{
		return id;
	}
}
