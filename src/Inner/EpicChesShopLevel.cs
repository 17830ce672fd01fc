/*
 * Holds one target-level row of an epic chest lot as display strings, so that amounts can be
 * pasted directly into localized description tokens.
 */
namespace Inner
{ 
    public class EpicChesShopLevel
    {
        public string TargetCharacterLevel;

        public string GoldFrom;
        public string GoldTo;
        public string SapphiresFrom;
        public string SapphiresTo;

        public string GuarantedCommon;
        public string GuarantedRare;
        public string GuarantedEpic;

        public string CommonCardsFrom;
        public string CommonCardsTo;

        public string RareCardsFrom;
        public string RareCardsTo;

        public string EpicCardsFrom;
        public string EpicCardsTo;
    }
}
