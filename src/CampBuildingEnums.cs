/// <summary>The building a CampBuildingPanel shows.</summary>
public enum BuildingUIType { GoldMine, GoldSilo, MasterCard, Workshop }

/// <summary>Current and next level side by side, or the single view of a building at its last level.</summary>
public enum PanelMode { TwoLevels, MaxLevel }
