/*
 * Singleton storage over the "cards_data" table that filters cards by the minimum character level
 * they require. Its instance is built on first access to Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardsDataStorage : BaseDataStorage<CardData>
{
    private static CardsDataStorage instance = null;

    private CardsDataStorage() : base("cards_data")
    {
    }

    public static CardsDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new CardsDataStorage();
            }
            return instance;
        }
    }

    public List<CardData> GetCardsByCharLevel(int level)
    {
        var result = new List<CardData>();
        var cards = GetData();
        // Result keeps the order returned by GetData.
        for(int i = 0; i < cards.Count; i++)
        {
            var card = cards[i];
            // The check is inclusive, so a card with MinCharLevel 5 is returned at level 5. An
            // empty list comes back when nothing qualifies.
            if (card.MinCharLevel <= level)
            {
                result.Add(card);
            }
        }
        return result;
    }
}
