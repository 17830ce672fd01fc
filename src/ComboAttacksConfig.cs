/*
 * Parses combo attack definitions from JSON and registers each one as a ComboInfo in
 * BattleHelper.battleData; nothing is kept on this object itself. Each entry needs a uid. It may
 * list cards and essential cards, and it names its target, team, type and family as enum strings.
 */
using System;
using System.Collections.Generic;
using SimpleJson;


public class ComboAttacksConfig : BaseGameData
{
    public ComboAttacksConfig() : base("combo_attacks") { }

    public override void Init(JsonArray json)
    {
        for (int i = 0; i < json.Count; i++)
        {
            JsonObject effConfig = (JsonObject)json[i];
            ComboInfo effect = new ComboInfo();
            // The name is read before the uid check so that the exception message can identify the
            // entry.
            effect.name = effConfig.Get<string>("name");
            if (!effConfig.ContainsKey("uid"))
            {
                // One entry without a uid aborts the whole Init, after earlier entries in the
                // array have already been registered.
                throw new Exception("There is no uid for effect: " + effect.name);
            }
            effect.uid = effConfig.Get<int>("uid");
            effect.description = effConfig.Get<string>("desc");
            effect.cards = new List<int>();

            // Both card lists stay empty when their key is absent. Each list element is an object,
            // and only its id is kept.
            if (effConfig.ContainsKey("cards"))
            {
                var jCards = effConfig.Get<JsonArray>("cards");

                for (int j = 0; j < jCards.Count; j++)
                {
                    effect.cards.Add(((JsonObject) jCards[j]).Get<int>("id"));
                }
            }

            effect.essentialCards = new List<int>();

            if (effConfig.ContainsKey("essentialCards"))
            {
                var jCards = effConfig.Get<JsonArray>("essentialCards");

                for (int j = 0; j < jCards.Count; j++)
                {
                    effect.essentialCards.Add(((JsonObject) jCards[j]).Get<int>("id"));
                }
            }

            effect.target = GameHelper.ParseEnum(effConfig.Get<string>("target"), ActionTarget.None);
            effect.targetTeam = GameHelper.ParseEnum(effConfig.Get<string>("targetTeam"), TeamTarget.None);
            effect.type = GameHelper.ParseEnum(effConfig.Get<string>("type"), ComboType.None);
            effect.family = GameHelper.ParseEnum(effConfig.Get<string>("family"), ComboFamily.None);
            effect.minAmount = effConfig.Get<int>("minAmount");
            effect.param = effConfig.Get<double>("param");
            effect.sameCards = effConfig.Get<bool>("sameCards");
            
            BattleHelper.battleData.AddComboInfo(effect);
        }
    }
}
