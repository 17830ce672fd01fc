/// <summary>
/// Tutorial steps, in the order they run (TutorialManager lists them per group). Each name is also
/// the "tutorial/{name}" term of its hint text.
/// </summary>
public enum TutorialStep
{
    unknown,
    masterCardIntro, selectCard, showCardUpgrade, selectCardSwap, showDeck, replaceCard, selectDeckOne,
    openPortal, findEnemy, battleViperSummon, battleOrfSummon, battleDiscardTroll, battleWin,
    decryptChest, decryptChestInstantly, openChest, watchCards,
    comboPickTotemH, comboPickTotemV, comboFinalPickTotemH,
    decryptSecondChest, decryptSecondChestInst, secondChestOpen,
    openShop, clickShopSlot,
    openWorkshop, pickShieldForDis, pickItemForUpgrade, instUpgradeItem,
    upgradeGoldMine
}

/// <summary>
/// Tutorial groups in the order they run; the profile's tutorialStage counts the groups saved.
/// The gold mine group (upgrading) runs last, started by the first gold collection.
/// </summary>
public enum TutorialGroup { none, masterCard, battle, chest, comboBattle, secondChest, shop, workshop, upgrading }
