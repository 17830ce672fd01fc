using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Camp layout's shop and cards: the shop's tab prefabs and cards on sale, the deck panel's tiles
/// and deck buttons, the card info, the chest slots and the chest panel, the HUD buttons of the cards,
/// the shop and the daily and king chests, and the tutorial's targets and hint.
/// </summary>
public partial class CampLayout
{
    /// <summary>A card tile's buttons bound as in the card prefab, on every copy (the stand-in's Instantiate copies no listeners).</summary>
    class CardTileButtons : MonoBehaviour
    {
        void Awake()
        {
            var tile = GetComponent<CardControl>();
            tile.border.GetComponent<Button>().onClick.AddListener(tile.OnControlClick);
            tile.buttons[0].GetComponent<Button>().onClick.AddListener(() => tile.OnButtonClick(0));
            tile.buttons[1].GetComponent<Button>().onClick.AddListener(() => tile.OnButtonClick(1));
            tile.btnBuy.button.onClick.AddListener(() => tile.OnButtonClick(0));
        }
    }

    /// <summary>A shop tab's button bound as in the tab prefab, on every copy.</summary>
    class TabButton : MonoBehaviour
    {
        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(GetComponent<TabItemControl>().OnClick);
        }
    }

    /// <summary>A shop row's lot image is its button, bound as in the row prefab, on every copy.</summary>
    class ShopRowButton : MonoBehaviour
    {
        void Awake()
        {
            var row = GetComponent<ShopSlotControl>();
            row.slotImage.GetComponent<Button>().onClick.AddListener(row.OnClickLot);
        }
    }

    /// <summary>A card tile: two buttons with image and label; the border and the buttons are tutorial targets (CardsPanel sets their steps).</summary>
    static CardControl Tile(CardControl tile, bool bound = true)
    {
        tile.buttons = new[] { Child(tile.transform, "button0"), Child(tile.transform, "button1") };
        tile.buttonsImages = tile.buttons.Select(b => b.AddComponent<Image>()).ToArray();
        tile.buttonsText = tile.buttons.Select(b => (TMPro.TMP_Text)Child(b.transform, "label").AddComponent<TMPro.TextMeshProUGUI>()).ToArray();
        foreach (var target in tile.buttons.Append(tile.border.gameObject))
        {
            target.AddComponent<Button>();
            Target<TutorialStepUI>(target);
        }
        if (bound)
            tile.gameObject.AddComponent<CardTileButtons>();
        return tile;
    }

    static CardControl NewTile(Transform parent, string name) => Tile(Child(parent, name).AddComponent<CardControl>());

    partial void LayoutShopAndCards(UIManagerCamp ui)
    {
        // the shop: its tab prefabs (a tab not selected is a button), its list's row, the three cards on sale; the lot's buy button
        foreach (var prefab in new[] { ui.shopPanel.tabActivePrefab, ui.shopPanel.tabNotActivePrefab })
            prefab.AddComponent<TabItemControl>();
        ui.shopPanel.tabNotActivePrefab.AddComponent<Button>();
        ui.shopPanel.tabNotActivePrefab.AddComponent<TabButton>();
        var shopRow = Child(ui.shopPanel.shopListView.transform, "shopRow").AddComponent<ShopSlotControl>();
        shopRow.slotImage.gameObject.AddComponent<Button>();
        shopRow.gameObject.AddComponent<ShopRowButton>();
        shopRow.gameObject.SetActive(false);
        ui.shopPanel.shopListView.DefaultItem = shopRow;
        ui.shopPanel.cardsForSale = Enumerable.Range(0, 3).Select(i => NewTile(ui.shopPanel.cardsGroup.transform, "cardForSale" + i)).ToArray();
        Bind(ui.shopLotPanel.buyButton.button, ui.shopLotPanel.OnButtonBuy);

        // the deck panel: six deck tiles, the three deck buttons, the collection tile prefab
        var cards = ui.masterCardPanel;
        cards.deckControls = Enumerable.Range(0, 6).Select(i => NewTile(cards.transform, "deckCard" + i)).ToArray();
        cards.deckButtons = Enumerable.Range(0, 3).Select(i =>
        {
            var image = Child(cards.transform, "deckButton" + i).AddComponent<Image>();
            Bind(image.gameObject.AddComponent<Button>(), () => cards.SelectDeck(i), i == 1 ? new[] { TutorialStep.selectDeckOne } : new TutorialStep[0]);
            return image;
        }).ToArray();
        Tile(cards.controlPrefab.AddComponent<CardControl>());

        // the card info: its creature block is a UI rect, its preview a card tile; its upgrade button
        ui.cardInfoPanel.creatureInfo.AddComponent<RectTransform>();
        Tile(ui.cardInfoPanel.cardPreview, false);
        Bind(ui.cardInfoPanel.btnUpgrade.button, ui.cardInfoPanel.UpgradeCurrentCard);

        // the magic mirror's three chest slots; the first is the tutorial chests' target
        var chestSteps = new[] { TutorialStep.decryptChest, TutorialStep.decryptChestInstantly, TutorialStep.openChest,
            TutorialStep.decryptSecondChest, TutorialStep.decryptSecondChestInst, TutorialStep.secondChestOpen };
        var mirror = ui.magicMirror;
        mirror.chestsSlots = Enumerable.Range(0, 3).Select(i =>
        {
            var slot = Child(mirror.transform, "chestSlot" + i).AddComponent<ChestSlotControl>();
            Bind(slot.button, slot.OnClick, i == 0 ? chestSteps : new TutorialStep[0]);
            return slot;
        }).ToArray();

        // the chest panel: the three chest models start hidden (an opening shows its own), so do the shop chest's
        // models, one per index ShowChest is called with (0 and 1 the shop lots' and a battle chest's, 4 the king's,
        // 5 the epic's), and the reveal's canvas (the opened chest shows it) with the reveal under it; the battle chests'
        // animation events reach their listeners; the summary's views, one per card and per item of the
        // balance; the skip button (the panel completes its step when the reveal ends)
        var chests = ui.shopChests;
        chests.shopChest.chests = Enumerable.Range(0, 6).Select(i => Child(chests.shopChest.transform, "chest" + i)).ToArray();
        foreach (var model in chests.shopChest.chests.Concat(new[] { chests.shopChest.gameObject, chests.commonChestObj, chests.wildChestObj, chests.chestCardsCanvas }))
            model.SetActive(false);
        Under(chests.chestCardsCanvas, chests.chestCardItem, chests.chestCardName, chests.chestItem, chests.chestItemName, chests.chestItemQuality,
            chests.chestGoldLabel, chests.skipCardButton, chests.summuryObj.transform);
        chests.commonChestObj.AddComponent<ChestListener>();
        chests.wildChestObj.AddComponent<ChestListener>();
        chests.sumCards = Children<ChestCardView>(chests.summuryObj.transform, 9);
        chests.sumItems = Children<ChestItemView>(chests.summuryObj.transform, 4);
        Target<TutorialStepUI>(chests.skipCardButton.gameObject, TutorialStep.watchCards);
        chests.skipCardButton.onClick.AddListener(chests.HideChestCard);

        // the HUD buttons opening the deck panel, the shop and the daily and king chests
        Bind(Child(ui.transform, "cardsButton").AddComponent<Button>(), cards.Show, TutorialStep.masterCardIntro);
        Bind(Child(ui.transform, "shopButton").AddComponent<Button>(), ui.shopPanel.Show, TutorialStep.openShop);
        Bind(Child(ui.transform, "dailyChestButton").AddComponent<Button>(), chests.OpenDailyChest);
        Bind(Child(ui.transform, "kingChestButton").AddComponent<Button>(), chests.OpenKingChest);

        // the tutorial hint, kept with the manager: a 200 x 100 box with one arrow per TutorialHintArrow, its tip on the box's edge
        var hint = TutorialManager.Instance.hint;
        if (hint.arrows.Length == 0)
        {
            ((RectTransform)hint.transform).sizeDelta = new Vector2(200, 100);
            float[] x = { .5f, .2f, .5f, .8f, 1, 1, 1, .8f, .5f, .2f, 0, 0, 0 }, y = { .5f, 1, 1, 1, .8f, .5f, .2f, 0, 0, 0, .2f, .5f, .8f };
            hint.arrows = x.Select((f, i) =>
            {
                var arrow = Child(hint.transform, ((TutorialHintArrow)i).ToString());
                arrow.transform.localPosition = new Vector3(f * 200, y[i] * 100, 0);
                return arrow;
            }).ToArray();
        }
    }
}
