/*
 * Holds per-character-level card counts for clan alms, split into give and take amounts per card
 * quality, and answers lookups by level, quality and direction.
 */
using System.Collections.Generic;
using SimpleJson;

public class ClanAlmsCardsConfigs : BaseGameData
{
    public class AlmsCardsConfig
    {
        /// <summary>
        /// Index 0 is common, 1 is rare and 2 is epic, matching the keys read in Init.
        /// </summary>
        public int[] giveArray;
        public int[] takeArray;
    }

    private Dictionary<int, AlmsCardsConfig> _data;

    public ClanAlmsCardsConfigs() : base("clan_alms_cards_configs")
    {
    }

    public override void Init(JsonArray json)
    {
        _data = new Dictionary<int, AlmsCardsConfig>();
        for (int i = 0; i < json.Count; i++)
        {
            JsonObject item = (JsonObject)json[i];
            AlmsCardsConfig data = new AlmsCardsConfig();
            data.giveArray = new int[3];
            data.giveArray[0] = item.Get<int>("giveCommon");
            data.giveArray[1] = item.Get<int>("giveRare");
            data.giveArray[2] = item.Get<int>("giveEpic");

            data.takeArray = new int[3];
            data.takeArray[0] = item.Get<int>("takeCommon");
            data.takeArray[1] = item.Get<int>("takeRare");
            data.takeArray[2] = item.Get<int>("takeEpic");

            // Add throws on a repeated targetCharacterLevel, so each level must appear once.
            _data.Add(item.Get<int>("targetCharacterLevel"), data);
        }
    }

    public int GetCardCount(int level, CardQuality cardQuality, bool isGive)
    {
        AlmsCardsConfig cData;
        if (_data.TryGetValue(level, out cData))
        {
            if (isGive)
            {
                // The quality enum's integer value is used as the array index, so a value outside
                // 0-2 throws IndexOutOfRangeException. An unknown level returns 0 instead of
                // throwing.
                return cData.giveArray[(int)cardQuality];
            }
            return cData.takeArray[(int)cardQuality];
        }

        return 0;
    }
}
