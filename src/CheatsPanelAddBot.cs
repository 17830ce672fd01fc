/*
 * Form that builds bot profiles as JSON and writes them to disk. InitDialog fills the item and
 * card comboboxes with "id name" strings. The select and input handlers parse ids and levels into
 * parallel arrays, clamp levels, and recompute the average item level, the average card level and
 * the two rating fields. OnShow resets the selections and most numeric fields, and attaches the
 * equip/deck switch listener that OnHide removes. PrepareRequestBody turns this state into one
 * JSON string and replaces the six card slots with random cards on each call. DumpBotInfo writes
 * howMuchBots such strings into a folder for the chosen level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using SimpleJson;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class CheatsPanelAddBot : BasePanel
{
	public CheatsPanel cheatsPanel;

	public TMP_InputField levelInput;
	public TMP_InputField charIdInput;
	public TMP_InputField battlesCountInput;
	public TMP_InputField winsCountInput;
	public TMP_InputField honorInput;
	public TMP_InputField howMuchBotsInput;
	public TMP_InputField mastercardLevelInput;
	public TMP_InputField workshopLevelInput;
	public TMP_InputField goldMineLevelInput;
	public TMP_InputField goldSiloLevelInput;
	public TMP_InputField avgItemLvlField;
	public TMP_InputField avgCardLevelField;
	public TMP_InputField charRatingBaseField;
	public TMP_InputField charRatingField;
	public TMP_InputField goldMineGoldField;
	public TMP_InputField goldSiloGoldField;
	
	public Switch switchEquipDeck;
	public GameObject equipment;
	public GameObject deck;
	
	/// <summary>
	/// The inspector arrays must hold at least as many entries as the private arrays they feed (3
	/// equipment, 3 runes, 6 cards), or OnShow indexes past their ends.
	/// </summary>
	public Combobox[] equipmentBox;
	public TMP_InputField[] equipmentLevelInputs;

	public Combobox[] runesBox;

	public Combobox[] cardBox;
	public TMP_InputField[] cardLevelInputs;

	/// <summary>
	/// Slots 0, 1 and 2 are weapon, shield and armor, matching the equipmentBox order set in
	/// LoadItemsList; -1 marks an empty slot.
	/// </summary>
	private int[] equipmentIds = new int[3];
	private int[] runesIds = new int[3];
	private int[] cardsIds = new int[6];
	/// <summary>
	/// Card and equipment levels are stored zero-based: a form value of 1 is kept as 0.
	/// </summary>
	private int[] cardsLvls = new int[6];
	private int[] equipmentLvls = new int[3];
	/// <summary>
	/// Filled in OnShow from each combobox's own InputField, so the select handlers can tell which
	/// box shows the chosen text.
	/// </summary>
	private InputField[] runesComboboxInputs = new InputField[3];
	private InputField[] cardsComboboxInputs = new InputField[6];
	
	private int charId;
	private int ratingBase = 0;
	private int rating = 0;
	private int honor = 0;
	private int level;
	private int winsCount = 0;
	private int avgItemLvl = 0;
	private int avgCardsLvl = 0;
	private int howMuchBots;
	private int battlesCount = 0;
	private int workshopLvl = 0;
	private int mastercardLvl = 0;
	private int goldMineLvl = 0;
	private int goldSiloLvl = 0;
	private int goldMineGold = 0;
	private int goldSiloGold = 0;


	/// <summary>
	/// A relative path, resolved against the process working directory by the Directory and File
	/// calls.
	/// </summary>
	internal const string BotDumpDirectoryPath = "Assets/../../ExportedBotsConfigs";

	private ObservableList<string> weapons = new ObservableList<string>();
	private ObservableList<string> shields = new ObservableList<string>();
	private ObservableList<string> armors = new ObservableList<string>();
	private ObservableList<string> runes = new ObservableList<string>();
	private ObservableList<string> cards = new ObservableList<string>();

	protected override void InitDialog()
	{
		base.InitDialog();
		
		LoadItemsList();
		LoadCardsList();
	}
	
	protected override void OnShow()
	{
		for(int i = 0; i < equipmentIds.Length; ++i)
		{
			equipmentIds[i] = -1;
			equipmentLvls[i] = 0;
			equipmentLevelInputs[i].text = "1";
		}

		for (int i = 0; i < runesIds.Length; ++i)
		{
			runesIds[i] = -1;
			runesComboboxInputs[i] = runesBox[i].gameObject.GetComponent<InputField>();
		}

		for(int i = 0; i < cardsIds.Length; ++i)
		{
			cardsIds[i] = -1;
			cardsComboboxInputs[i] = cardBox[i].gameObject.GetComponent<InputField>();
			cardLevelInputs[i].text = "1";
			cardsLvls[i] = 0;
		}

		charId = 1;
		honor = 0;
		level = 1;
		winsCount = 0;
		howMuchBots = 1;
		battlesCount = 0;
		workshopLvl = 1;
		mastercardLvl = 1;
		goldMineLvl = 1;
		goldSiloLvl = 1;
		// Gold starts at the full capacity of the mine and silo at their starting level; the cast
		// truncates any fraction.
		goldMineGold = (int)GoldMineDataStorage.Instance.GetInfoByLevel(goldMineLvl).capacity;
		goldSiloGold = (int)GoldSiloDataStorage.Instance.GetInfoByLevel(goldSiloLvl).capacity;

		levelInput.text = level.ToString();
		honorInput.text = honor.ToString();
		charIdInput.text = charId.ToString();
		winsCountInput.text = winsCount.ToString();
		howMuchBotsInput.text = howMuchBots.ToString();
		battlesCountInput.text = battlesCount.ToString();
		workshopLevelInput.text = workshopLvl.ToString();
		mastercardLevelInput.text = mastercardLvl.ToString();
		goldMineLevelInput.text = goldMineLvl.ToString();
		goldSiloLevelInput.text = goldSiloLvl.ToString();
		goldMineGoldField.text = goldMineGold.ToString();
		goldSiloGoldField.text = goldSiloGold.ToString();

		// Added on every show and removed in OnHide, so listeners do not pile up across openings.
		switchEquipDeck.OnValueChanged.AddListener(OnSwitchValueChanged);
	}

	protected override void OnHide()
	{
		switchEquipDeck.OnValueChanged.RemoveAllListeners();
	}

	private void OnSwitchValueChanged(bool value)
	{
		// On shows the deck panel and hides equipment; off does the reverse.
		equipment.SetActive(!value);
		deck.SetActive(value);
	}

	private void LoadItemsList()
	{
		// Put first so a rune box can be cleared: its id parses to -1, which the -1 checks skip.
		runes.Add("-1 empty");

		var itemDatas = ItemsDataStorage.Instance.GetData();
		for (int i = 0; i < itemDatas.Count; ++i)
		{
			// Items with an id above 400 are left out of every list.
			if (itemDatas[i].GetId() > 400)
				continue;

			string value = $"{itemDatas[i].GetId()} {ScriptLocalization.Get(itemDatas[i].name)}";

			switch (itemDatas[i].type)
			{
				case ItemType.Weapon:
					weapons.Add(value);
					break;
				case ItemType.Shield:
					shields.Add(value);
					break;
				case ItemType.Armor:
					armors.Add(value);
					break;
				case ItemType.Rune:
					runes.Add(value);
					break;
				default:
					break;
			}
		}

		// This order fixes which equipmentIds slot each select handler writes.
		equipmentBox[0].ListView.DataSource = weapons;
		equipmentBox[1].ListView.DataSource = shields;
		equipmentBox[2].ListView.DataSource = armors;
		for (int i = 0; i < runesBox.Length; ++i)
		{
			// Every rune box shares one list; LoadCardsList does the same for card boxes.
			runesBox[i].ListView.DataSource = runes;
		}
	}

	private void LoadCardsList()
	{
		var coll = MasterCard.Instance.collection;
		for (int i = 0; i < coll.Count; ++i)
		{
			//id + cardname
			string value = $"{coll[i].GetId()} {ScriptLocalization.Get(coll[i].data.name)}";
			cards.Add(value);
		}

		coll = MasterCard.Instance.unavailable;
		for (int i = 0; i < coll.Count; ++i)
		{
			//id + cardname
			string value = $"{coll[i].GetId()} {ScriptLocalization.Get(coll[i].data.name)}";
			cards.Add(value);
		}

		for (int i = 0; i < cardBox.Length; ++i)
		{
			cardBox[i].ListView.DataSource = cards;
		}
	}

	public void OnWeaponSelect(int index, string value)
	{
		var str = value.Split(' ');
		// Only the text before the first space is used; the index argument is ignored.
		int.TryParse(str[0], out equipmentIds[0]);
		UpdateAverageItemLvl();
	}

	public void OnShieldSelect(int index, string value)
	{
		var str = value.Split(' ');
		int.TryParse(str[0], out equipmentIds[1]);
		UpdateAverageItemLvl();
	}

	public void OnArmorSelect(int index, string value)
	{
		var str = value.Split(' ');
		int.TryParse(str[0], out equipmentIds[2]);
		UpdateAverageItemLvl();
	}

	public void OnRuneSelect(int index, string value)
	{
		// The event does not say which box fired, so every box whose input text equals the value
		// gets the id. Two boxes showing the same rune both take it.
		for (int i = 0; i < runesBox.Length; ++i)
		{
			if (runesComboboxInputs[i].text.Equals(value))
			{
				var str = value.Split(' ');
				int.TryParse(str[0], out runesIds[i]);
			}
		}

		UpdateAverageItemLvl();
	}

	public void OnCardSelect(int index, string value)
	{
		for (int i = 0; i < cardBox.Length; ++i)
		{
			if (cardsComboboxInputs[i].text.Equals(value))
			{
				var id = value.Split(' ');
				int.TryParse(id[0], out cardsIds[i]);
			}
		}

		UpdateAverageCardLevel();
	}

	/// <summary>
	/// Matching input fields are found by their text, clamped to 1..10 and stored minus one. For
	/// example, 15 becomes text "10" and level 9; "abc" parses to 0, is raised to 1 and stored as
	/// 0.
	/// </summary>
	public void OnUpdateEquipLevelInputField(string value)
	{
		for(int i = 0; i < equipmentLevelInputs.Length; ++i)
		{
			if (equipmentLevelInputs[i].text.Equals(value))
			{
				int lvl;
				int.TryParse(value, out lvl);
				//inputField gives out 1-10 but levels in file are 0-9 so when saving lvl - 1
				if (lvl > 10)
				{
					lvl = 10;
				}
				else if (lvl < 1)
				{
					lvl = 1;
				}

				equipmentLevelInputs[i].text = lvl.ToString();
				equipmentLvls[i] = lvl - 1;
			}
		}

		UpdateAverageItemLvl();
	}

	public void OnUpdateCardLeveInputField(string value)
	{
		for (int i = 0; i < cardLevelInputs.Length; ++i)
		{
			if (cardLevelInputs[i].text.Equals(value))
			{
				int lvl;
				int.TryParse(value, out lvl);
				//inputField gives out 1-10 but levels in file are 0-9 so when saving lvl - 1
				if (lvl > 10)
				{
					lvl = 10;
				}
				else if (lvl < 1)
				{
					lvl = 1;
				}

				cardLevelInputs[i].text = lvl.ToString();
				cardsLvls[i] = lvl - 1;
			}
		}

		UpdateAverageCardLevel();
	}

	public void OnUpdateHowMuchField(string value)
	{
		// Reads the field itself rather than the argument, and keeps the count within 1..1000.
		int.TryParse(howMuchBotsInput.text, out howMuchBots);

		if (howMuchBots < 1)
		{
			howMuchBots = 1;
		}
		else if (howMuchBots > 1000)
		{
			howMuchBots = 1000;
		}

		howMuchBotsInput.text = howMuchBots.ToString();
	}

	/// <summary>
	/// Any change re-clamps all four building levels to 1..10. Mine and silo gold are then reset to
	/// full capacity at the new levels, overwriting the gold fields.
	/// </summary>
	public void OnUpdateCampBuildingLevelField(string value)
	{
		//way to proper work we need to check all fields and correct them 
		int.TryParse(workshopLevelInput.text, out workshopLvl);
		if (workshopLvl < 1)
		{
			workshopLvl = 1;
		}
		else if(workshopLvl > 10)
		{
			workshopLvl = 10;
		}

		int.TryParse(mastercardLevelInput.text, out mastercardLvl);
		if (mastercardLvl < 1)
		{
			mastercardLvl = 1;
		}
		else if (mastercardLvl > 10)
		{
			mastercardLvl = 10;
		}

		int.TryParse(goldMineLevelInput.text, out goldMineLvl);
		if (goldMineLvl < 1)
		{
			goldMineLvl = 1;
		}
		else if (goldMineLvl > 10)
		{
			goldMineLvl = 10;
		}

		int.TryParse(goldSiloLevelInput.text, out goldSiloLvl);
		if (goldSiloLvl < 1)
		{
			goldSiloLvl = 1;
		}
		else if (goldSiloLvl > 10)
		{
			goldSiloLvl = 10;
		}

		workshopLevelInput.text = workshopLvl.ToString();
		mastercardLevelInput.text = mastercardLvl.ToString();
		goldMineLevelInput.text = goldMineLvl.ToString();
		goldSiloLevelInput.text = goldSiloLvl.ToString();

		goldMineGold = (int)GoldMineDataStorage.Instance.GetInfoByLevel(goldMineLvl).capacity;
		goldSiloGold = (int)GoldSiloDataStorage.Instance.GetInfoByLevel(goldSiloLvl).capacity;

		goldMineGoldField.text = goldMineGold.ToString();
		goldSiloGoldField.text = goldSiloGold.ToString();
	}

	public void OnUpdateInputFields(string value)
	{
		// Failed parses write 0, and these values are not clamped.
		int.TryParse(levelInput.text, out this.level);
		int.TryParse(charIdInput.text, out this.charId);
		int.TryParse(winsCountInput.text, out this.winsCount);
		int.TryParse(honorInput.text, out this.honor);
		int.TryParse(battlesCountInput.text, out this.battlesCount);

		UpdateCharRating();
	}

	/// <summary>
	/// Sums levelWeight over the picked equipment at their chosen levels and the picked runes at
	/// level 0, then divides with integer truncation. For example, weights 10, 12 and 15 give 37 /
	/// 3 = 12. With nothing picked it returns early, so avgItemLvl keeps its previous value.
	/// </summary>
	private void UpdateAverageItemLvl()
	{
		int avrLvl = 0;
		int count = 0;
		for (int i = 0; i < equipmentIds.Length; ++i)
		{
			if (equipmentIds[i] == -1)
				continue;

			avrLvl += ItemsDataStorage.Instance.GetById(equipmentIds[i]).GetInfoByLevel(equipmentLvls[i]).levelWeight;
			count++;
		}

		for (int i = 0; i < runesIds.Length; ++i)
		{
			if (runesIds[i] == -1)
				continue;

			avrLvl += ItemsDataStorage.Instance.GetById(runesIds[i]).GetInfoByLevel(0).levelWeight;
			count++;
		}

		if (count == 0)
			return;

		avrLvl = avrLvl / count;

		this.avgItemLvl = avrLvl;
		avgItemLvlField.text = avrLvl.ToString();

		UpdateCharRating();
	}

	/// <summary>
	/// Same pattern as the item average: 6 slots, -1 skipped, truncated mean, and no update when
	/// every slot is empty.
	/// </summary>
	private void UpdateAverageCardLevel()
	{
		int avrLvl = 0;
		int count = 0;
		for (int i = 0; i < cardsIds.Length; ++i)
		{
			if (cardsIds[i] == -1)
				continue;

			avrLvl += CardsDataStorage.Instance.GetById(cardsIds[i]).GetInfoByLevel(cardsLvls[i]).levelWeight;
			count++;
		}

		if (count == 0)
			return;

		avrLvl = avrLvl / count;

		this.avgCardsLvl = avrLvl;
		avgCardLevelField.text = avrLvl.ToString();

		UpdateCharRating();
	}

	private void UpdateCharRating()
	{
		var gd = GameData.Instance;
		var playerK = gd.configsCoefficients.playerK;
		var equipmentK = gd.configsCoefficients.equipK;
		var cardsK = gd.configsCoefficients.cardsK;

		// For example, level 5 with playerK 10, avgItemLvl 12 with equipK 2, and avgCardsLvl 8
		// with cardsK 3 give 50 + 24 + 24 = 98; with honor 20 the rating is 118.
		ratingBase = level * playerK + avgItemLvl * equipmentK + avgCardsLvl * cardsK;

		charRatingBaseField.text = ratingBase.ToString();

		rating = honor + ratingBase;

		charRatingField.text = rating.ToString();
	}

	/// <summary>
	/// Prepare all the specified bot cheat request params as a string
	/// </summary>
	/// <returns></returns>
	public string PrepareRequestBody()
	{
		// Check param(s) -----
		for (int i = 0; i < equipmentIds.Length; ++i)
		{
			// All three equipment slots are required, so null means "do not write"; runes may stay
			// empty.
			if (equipmentIds[i] == -1)
			{
				cheatsPanel.LogCheat("предметы не заданы!", true);
				return null;
			}
		}
		
		// Prepare all the params values and construct request body -----
		var jsonElements = new JsonObject();
		jsonElements.Add("currentActiveDeck", 0);
		jsonElements.Add("characterId", charId);
		jsonElements.Add("experienceCounter", 0);
		jsonElements.Add("levelCounter", level);
		jsonElements.Add("battleCount", battlesCount);
		jsonElements.Add("numOfWins", winsCount);
		jsonElements.Add("honor", honor);
		jsonElements.Add("equipmentCoefficient", avgItemLvl);


		// cards construct 
		int barCardsLvl = level - 1;
		List<CardData> cards = CardsDataStorage.Instance.GetCardsByCharLevel(level);
		// These six card ids are never picked for bots.
		cards.RemoveAll((item) => item.GetId() == 129 
														|| item.GetId() == 130 
														|| item.GetId() == 131
														|| item.GetId() == 210
														|| item.GetId() == 211
														|| item.GetId() == 212);

		// Each slot takes a distinct card, because picked cards are removed. The filtered list
		// must hold at least six cards, or indexing an empty list throws.
		for (int i = 0; i < cardsIds.Length; i += 1)
		{
			int randomIndex = UnityEngine.Random.Range(0, cards.Count);
			CardData tempCardData = cards[randomIndex];


			int levelIndex = tempCardData.GetLevelsCount() - 1;
			int mincardLvl;
			// The minimum level is set by quality: common bar−2, rare bar−3, epic bar−4, other
			// qualities 0, then raised to at least 0. For example, bar 7 for a rare card with 10
			// levels gives min 4 and max min(7, 9) = 7.
			switch (tempCardData.quality)
			{
				case CardQuality.Common:
				{
					mincardLvl = barCardsLvl - 2;
					break;
				}
				case CardQuality.Rare:
				{
					mincardLvl = barCardsLvl - 3;
					break;
				}
				case CardQuality.Epic:
				{
					mincardLvl = barCardsLvl - 4;
					break;
				}
				default:
				{
					mincardLvl = 0;
					break;
				}
			}

			mincardLvl = UnityEngine.Mathf.Max(mincardLvl, 0);

			int maxcardLvl = UnityEngine.Mathf.Min(barCardsLvl, levelIndex);
			int cardLvl;
			// The int Random.Range excludes its upper bound, so +1 makes max reachable. For
			// example, min 2 and max 5 pick from 2..5. When min is not below max, the card gets
			// max, the capped level.
			if (mincardLvl < maxcardLvl)
			{
				cardLvl = UnityEngine.Random.Range(mincardLvl, maxcardLvl + 1);
			}
			else
			{
				cardLvl = maxcardLvl;
			}

			// Overwrites any cards and levels picked in the form, so manual card choices never
			// reach the output.
			cardsIds[i] = tempCardData.GetId();
			cardsLvls[i] = cardLvl;

			// remove used card from cards copy
			cards.RemoveAt(randomIndex);
		}

		// Recomputed from the random cards before cardsCoefficient is written; this also refreshes
		// the rating fields.
		UpdateAverageCardLevel();
		jsonElements.Add("cardsCoefficient", avgCardsLvl);
		
		var cardsArray = new JsonArray();

		for (int i = 0; i < cardsIds.Length; i++)
		{
			var cardObj = new JsonObject();
			cardObj.Add("cardId", cardsIds[i]);
			cardObj.Add("cardLevel", cardsLvls[i]);
			// Every card is placed in all three decks with one consumable.
			cardObj.Add("consumables", 1);
			cardObj.Add("isInFirstDeck", true);
			cardObj.Add("isInSecondDeck",true);
			cardObj.Add("isInThirdDeck", true);
			
			cardsArray.Add(cardObj);
		}
		
		jsonElements.Add("cards", cardsArray);

		var equipmentArray = new JsonArray();

		for (int i = 0; i < equipmentIds.Length; i++)
		{
			var itemObj = new JsonObject();
			itemObj.Add("itemId", equipmentIds[i]);
			itemObj.Add("itemLevel", equipmentLvls[i]);
			// Equipment always uses slot 0, while runes use their box index, so a rune in the
			// third box keeps slot 2 even when earlier boxes are empty.
			itemObj.Add("slotNum", 0);
			
			equipmentArray.Add(itemObj);
		}
		
		jsonElements.Add("equipedItems", equipmentArray);

		var runesArray = new JsonArray();

		for (int i = 0; i < runesIds.Length; i++)
		{
			if (runesIds[i] == -1)
			{
				continue;
			}
			var runeObj = new JsonObject();
			runeObj.Add("itemId", runesIds[i]);
			runeObj.Add("slotNum", i);
			runesArray.Add(runeObj);
		}

		jsonElements.Add("equipedRunes", runesArray);

		var campObj = new JsonObject();

		campObj.Add("cardsMasterLevel", mastercardLvl);
		campObj.Add("workshopLevel", workshopLvl);

		campObj.Add("goldMineLevel", goldMineLvl);
		campObj.Add("goldMineGold", goldMineGold);
		campObj.Add("goldSiloLevel", goldSiloLvl);
		campObj.Add("goldSiloGold", goldSiloGold);

		jsonElements.Add("base", campObj);

		jsonElements.Add("cloneThatSynthNumOfTimes", 1);
		

		return jsonElements.ToString();
	}

	public void DumpBotInfo()
	{
		if (!Directory.Exists(BotDumpDirectoryPath))
		{
			Directory.CreateDirectory(BotDumpDirectoryPath);
		}
		
		// Each level gets its own folder, and an existing one is refused, so an earlier dump for
		// that level is never overwritten.
		string generationPath = Path.Combine(BotDumpDirectoryPath, $"Level_{level}");
		if (Directory.Exists(generationPath))
		{
			cheatsPanel.LogCheat("ERROR: see console for more information");
			Debug.LogError($"Path '{generationPath}' already exists!");
			return;
		}

		Directory.CreateDirectory(generationPath);
		cheatsPanel.LogCheat("wait........", false);
		for (int i = 0; i < howMuchBots; ++i)
		{
			// The "00" format pads to at least two digits: BotConfig00.json to BotConfig99.json,
			// then BotConfig100.json.
			string path = string.Format("{0}/BotConfig{1:00}.json", generationPath, i);
			// Cards are re-rolled on every call, so bots in one dump differ in cards but share
			// level, equipment, runes and camp.
			var body = PrepareRequestBody();
			if (body != null)
			{
				File.WriteAllText(path, body);
			}
			else
			{
				cheatsPanel.LogCheat("ERROR: see console for more information");
				Debug.LogError($"can not dump bot config #{i}");
				// The level's folder goes, so a dump after the form is mended is not refused.
				Directory.Delete(generationPath, true);
				// break the method execution
				return;
			}
		}

		cheatsPanel.LogCheat("bot config dump success", false);
	}

	public void AddBot()
	{
		cheatsPanel.LogCheat("ERROR");
	}
}
