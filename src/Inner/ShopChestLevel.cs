/*
 * Holds one target-level row of chest lot reward ranges as strings, ready to substitute into
 * description tokens.
 */
namespace Inner
{
    public class ShopChestLevel
    {
        public string GoldFrom;
        public string GoldTo;
        public string SapphiresFrom;
        public string SapphiresTo;

        public string CommonCardsFrom;
        public string CommonCardsTo;

        public string RareCardsFrom;
        public string RareCardsTo;

        public string EpicCardsFrom;
        public string EpicCardsTo;
    }
}
