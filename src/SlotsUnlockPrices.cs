/*
 * Reads sapphire unlock prices by array position: entry 0 is the second rune slot, entry 1 the
 * third rune slot and entry 2 the chest slot. Fewer than three entries throw.
 */
using SimpleJson;

public class SlotsUnlockPrices : BaseGameData
{
    public int runeSecondSlot;
    public int runeThirdSlot;
    public int chestSlot;

    public SlotsUnlockPrices() : base("slots_unlock_prices") { }

    public override void Init(JsonArray json)
    {
        runeSecondSlot = ((JsonObject)json[0]).Get<int>("sapphiresPriceToUnlock");
        runeThirdSlot = ((JsonObject)json[1]).Get<int>("sapphiresPriceToUnlock");
        chestSlot = ((JsonObject)json[2]).Get<int>("sapphiresPriceToUnlock");
    }
}
