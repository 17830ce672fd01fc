using SimpleJson;

public class ConfigsCoefficients : BaseGameData
{
    public int chestsSlotsStartCapacity;
    public int playerK;
    public int equipK;
    public int cardsK;

    public ConfigsCoefficients() : base("configs_coefficients") { }

    /// <summary>
    /// Reads only the first entry of the table; any further entries are ignored.
    /// </summary>
    public override void Init(JsonArray json)
    {
        // The field keys differ from the member names, so "equipmentK" fills equipK.
        JsonObject data = (JsonObject) json[0];

        chestsSlotsStartCapacity = data.Get<int>("cards_chest_slots_start_capacity");
        playerK = data.Get<int>("playerK");
        equipK = data.Get<int>("equipmentK");
        cardsK = data.Get<int>("cardsK");
    }
}
