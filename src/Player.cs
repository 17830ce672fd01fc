/*
 * Runs each side's turn in a battle and holds the side-level helpers around it: slot lookups, deck
 * shuffling and drawing, item-driven bonuses and unit removal. A turn goes PrepareForTurn, then
 * StartTurn to fill model.sideRoundList with the side's ready units, then repeated UpdateTurn and
 * UpdateUnitTurn calls. Those calls move one unit at a time into model.activeUnit and drive it
 * through Unit.UpdateTurn until it finishes or dies. All state lives in the BattleModel passed in,
 * and view updates go out through SharedGameController events.
 */
using System.Collections.Generic;

public static class Player
{
	/// <summary>
	/// Gives every occupied slot its Unit.PrepareForTurn step, then handles the character in slot
	/// BattleController.CharacterSlotIndex. A living character gets a fresh free-special roll each
	/// turn. A player-side character has specialActionUID reset to -1, while an enemy character
	/// keeps its value.
	/// </summary>
	public static void PrepareForTurn (BattleModel model, UnitModel[] units)
	{
		foreach (UnitModel unit in units) {
			if (unit == null) {
				continue;
			}
			Unit.PrepareForTurn (model, unit);
		}
		
		UnitModel playerCharacter = units [BattleController.CharacterSlotIndex];
		
		if (playerCharacter != null && !playerCharacter.isDead) {
			playerCharacter.isFreeSpecial = CheckFreeCardChance (model, playerCharacter);
		}

		if (playerCharacter != null && playerCharacter.side == PlayerSide.Player) {
			playerCharacter.specialActionUID = -1;
		}
	}
	
	/// <summary>
	/// Rebuilds the turn queue from scratch and sets every queued unit to Idle. Empty slots and
	/// stunned units are left out for this turn. Queue order is the order of the units array, and
	/// UpdateTurn takes units from the front. Clearing activeUnit lets the first UpdateTurn call
	/// pick a unit.
	/// </summary>
	public static void StartTurn (BattleModel model, UnitModel[] units, int tick)
	{
		model.sideRoundList.Clear ();
		for (int i = 0; i < units.Length; i++) {
			UnitModel unit = units [i];
			if (unit == null || unit.isStunned) {
				continue;
			}
			Unit.SetTurnState (model, unit, UnitTurnState.Idle);
			model.sideRoundList.Add (unit);
		}
		model.activeUnit = null;
	}

	/// <summary>
	/// Moves at most one unit per call from the queue front into activeUnit, because the loop body
	/// always returns. It does nothing while a unit is still active. If the front unit is a
	/// character whose side is in the middle of a card discard, it returns and leaves the queue
	/// alone, so that character is retried once the side's discard state is back to Idle.
	/// </summary>
	public static void UpdateTurn (BattleModel model, int tick)
	{
		if (model.activeUnit != null) {
			return;
		}
		
		while (model.sideRoundList.Count > 0) {

			// Skeleton stats are recalculated before every pick, so they follow the skeletons
			// currently in the spawn slots.
			PrepareSkeletons (model);

			UnitModel unit = model.sideRoundList [0];

			if ((Unit.IsCharacter (unit) && unit.side == PlayerSide.Player && model.playerDiscardState != CardDiscardState.Idle) ||
				(Unit.IsCharacter (unit) && unit.side == PlayerSide.Enemy && model.enemyDiscardState != CardDiscardState.Idle)) {
				return;
			}
			model.activeUnit = unit;
			
			// The unit leaves the queue only after the discard check has passed, so a blocked
			// character stays at the front.
			model.sideRoundList.RemoveAt (0);
			model.activeUnit.freeRepeatSpecial = Unit.CanCharacterRepeatCard (model, model.activeUnit);
			
			// A unit left in FinishedTurn is put back to Idle first, because UpdateUnitTurn
			// releases any active unit it finds in FinishedTurn.
			if (model.activeUnit.turnState == UnitTurnState.FinishedTurn) {
				Unit.SetTurnState (model, model.activeUnit, UnitTurnState.Idle);
			}
			
			Unit.UpdateTurn (model, model.activeUnit, tick);
			
			//update only first active unit
			return;
		}
	}

	/// <summary>
	/// Recomputes bonus hp and damage for each skeleton that carries the SkeletonPower effect,
	/// scaled by the number of skeletons in the spawn slots of both sides. A unit counts as a
	/// skeleton when its animationName contains "keleton". Dead units still in a slot count too,
	/// because the check does not look at isDead.
	/// </summary>
	static void PrepareSkeletons (BattleModel model)
	{
		List<UnitModel> unitsWithPower = new List<UnitModel> ();
		int skeletonsCount = 0;
		for (int i = 0; i < model.playerSpawnPoints.Length; i++) {
			UnitModel unit = model.playerSpawnPoints [i];
			if (unit == null || !unit.animationName.Contains ("keleton")) {
				continue;
			}
			skeletonsCount++;
			if (unit.equipmentEffects == null || !unit.equipmentEffects.ContainsKey (ItemSpecialType.SkeletonPower)) {
				continue;
			}
			unitsWithPower.Add (unit);
		}
		for (int i = 0; i < model.enemySpawnPoints.Length; i++) {
			UnitModel unit = model.enemySpawnPoints [i];
			if (unit == null || !unit.animationName.Contains ("keleton")) {
				continue;
			}
			skeletonsCount++;
			if (unit.equipmentEffects == null || !unit.equipmentEffects.ContainsKey (ItemSpecialType.SkeletonPower)) {
				continue;
			}
			unitsWithPower.Add (unit);
		}
		// Scales each bonus by one less than the skeleton total, so three skeletons give a
		// multiplier of 2. With no skeletons the count is -1, but then unitsWithPower is empty and
		// nothing is applied.
		skeletonsCount--;
		
		// Each change starts as default minus current, which cancels the bonus from the previous
		// call, and then adds the fresh bonus from every SkeletonPower entry. Example:
		// damageDefault 10, current damage 12, one counted skeleton and a 10% damageFactor give a
		// change of -2 + 1 = -1, so damage ends at 11.
		for (int i = 0; i < unitsWithPower.Count; i++) {
			// calculate damage
			double totalDamageChange = unitsWithPower [i].damageDefault - unitsWithPower [i].damage;
			// calculate hp
			double totalHpChange = unitsWithPower [i].hpDefault - unitsWithPower [i].hpMax;
			double hpPercentChange = 1;
			List<int> skillIds = unitsWithPower [i].equipmentEffects [ItemSpecialType.SkeletonPower];
			for (int j = 0; j < skillIds.Count; j++) {
				ItemEffectSkeletonPowerData skeletonPowerData = (ItemEffectSkeletonPowerData)BattleHelper.GetItemEffectData (skillIds [j], false);
				
				// The target is based on the default stats, so repeated calls move the value
				// toward the target instead of stacking, while each skill adds its own part. For
				// example, hpDefault 100, count 2 and hpFactor 10% give a new max of 120.
				double newHpMax = unitsWithPower [i].hpDefault + unitsWithPower [i].hpDefault * (skeletonsCount * BattleHelper.GetPercent (skeletonPowerData.hpFactor));
				totalHpChange += (newHpMax - unitsWithPower [i].hpDefault);
				
				double newDamage = unitsWithPower [i].damageDefault + unitsWithPower [i].damageDefault * (skeletonsCount * BattleHelper.GetPercent (skeletonPowerData.damageFactor));
				totalDamageChange += (newDamage - unitsWithPower [i].damageDefault);
			}
			
			totalHpChange = BattleHelper.RoundDouble (totalHpChange);
			// Keeps hp at the same fraction of the maximum, so 50 of 100 hp becomes 60 when the
			// max rises to 120.
			hpPercentChange = unitsWithPower [i].hp / unitsWithPower [i].hpMax;
			unitsWithPower [i].hpMax += totalHpChange;
			unitsWithPower [i].hp = BattleHelper.RoundDouble (hpPercentChange * unitsWithPower [i].hpMax);
			
			totalDamageChange = BattleHelper.RoundDouble (totalDamageChange);
			unitsWithPower [i].damage += totalDamageChange;

			// The fx depends only on the hp change, so a damage-only change, or an hp change that
			// rounds to zero, plays nothing.
			string fxName = string.Empty;
			if (totalHpChange > 0) {
				fxName = "fx_" + unitsWithPower [i].animationName + "_powerIn";
			} else if (totalHpChange < 0) {
				fxName = "fx_" + unitsWithPower [i].animationName + "_powerOut";
			}
			
			if (!string.IsNullOrEmpty (fxName)) {
				SharedGameController.PlayFx (unitsWithPower [i], fxName);
			}
		}
	}

	/// <summary>
	/// Returns false while the active unit is still acting, and drives it one more step. Returns
	/// true once no unit is active, including on the call that releases a unit that has finished or
	/// died. That is the state in which UpdateTurn can take the next queued unit.
	/// </summary>
	public static bool UpdateUnitTurn (BattleModel model, int tick)
	{
		if (model.activeUnit != null) {
			if (model.activeUnit.turnState == UnitTurnState.FinishedTurn || model.activeUnit.isDead) {
				model.activeUnit = null;
			} else {
				Unit.UpdateTurn (model, model.activeUnit, tick);
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Packs the living units into a list with no gaps, so list indices do not match slot indices.
	/// </summary>
	public static List<UnitModel> GetAliveUnits (BattleModel model, PlayerSide side)
	{
		UnitModel[] units = GetSpawnPoints (model, side);
		List<UnitModel> result = new List<UnitModel> ();
		for (int i = 0; i < units.Length; i++) {
			UnitModel unit = units [i];
			if (unit == null || unit.isDead) {
				continue;
			}
			result.Add (unit);
		}
		return result;
	}
	
	/// <summary>
	/// Returns one entry per slot, with null for both empty slots and dead units, so index i is
	/// always slot i.
	/// </summary>
	public static List<UnitModel> GetAliveUnitInSlots (BattleModel model, PlayerSide side)
	{
		UnitModel[] units = GetSpawnPoints (model, side);
		List<UnitModel> result = new List<UnitModel> ();
		for (int i = 0; i < units.Length; i++) {
			UnitModel unit = units [i];
			if (unit != null && !unit.isDead) {
				result.Add (unit);
			} else {
				result.Add (null);
			}
		}
		return result;
	}
	
	/// <summary>
	/// Only a null slot counts as empty; a dead unit still in its slot keeps the slot occupied.
	/// </summary>
	public static bool HasEmptySpawnPoints (BattleModel model, PlayerSide side)
	{
		UnitModel[] units = GetSpawnPoints (model, side);
		for (int i = 0; i < units.Length; i++) {
			if (units [i] == null) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the model's own array, so writes through it change the battle state.
	/// </summary>
	public static UnitModel[] GetSpawnPoints (BattleModel model, PlayerSide side)
	{
		return (side == PlayerSide.Player) ? model.playerSpawnPoints : model.enemySpawnPoints;
	}
	
	public static PlayerSide GetOppositeSide (PlayerSide side)
	{
		return (side == PlayerSide.Player) ? PlayerSide.Enemy : PlayerSide.Player;
	}

	static UnitModel GetUnit (BattleModel model, PlayerSide side, int slotId)
	{
		return (side == PlayerSide.Player) ? model.playerSpawnPoints [slotId] : model.enemySpawnPoints [slotId];
	}

	/// <summary>
	/// Returns null when the character slot is empty.
	/// </summary>
	public static UnitModel GetCharacter (BattleModel model, PlayerSide side)
	{
		return GetUnit (model, side, BattleController.CharacterSlotIndex);
	}
	
	/// <summary>
	/// Returns the first unit in the side's slots with this instanceId, or null when none matches.
	/// Dead units still in a slot are matched too.
	/// </summary>
	public static UnitModel GetUnitByInstanceId (BattleModel model, PlayerSide side, int instanceId)
	{
		UnitModel[] units = GetSpawnPoints (model, side);
		for (int i = 0; i < units.Length; i++) {
			if (units [i] != null && units [i].instanceId == instanceId) {
				return units [i];
			}
		}
		return null;
	}

	/// <summary>
	/// Sums freeCardChance over every FreeCard item the unit carries and makes one roll with the
	/// total. For example, items of 10 and 15 give a single roll at 25. Units without the effect
	/// never get a free card.
	/// </summary>
	static bool CheckFreeCardChance (BattleModel model, UnitModel unit)
	{
		if (Unit.HasEquipmentEffects (unit, ItemSpecialType.FreeCard)) {
			List<int> itemIds = unit.equipmentEffects [ItemSpecialType.FreeCard];
			double freeCardChance = 0;
			for (int i = 0; i < itemIds.Count; i++) {
				ItemEffectFreeCardData freeCardData = (ItemEffectFreeCardData)BattleHelper.GetItemEffectData (itemIds [i], false);
				freeCardChance += freeCardData.freeCardChance;
			}
			freeCardChance = BattleHelper.RoundDouble (freeCardChance);
			return BattleHelper.CheckChance (model, freeCardChance);
		}
		return false;
	}

	/// <summary>
	/// Returns null when school is None, when the side's character is missing or dead, or when it
	/// has no CardSchool effects. Otherwise it returns a list, possibly empty, of the character's
	/// CardSchool entries whose actionType is Effect. Apart from the None check, the school
	/// argument is not compared with the entries.
	/// </summary>
	public static List<ItemEffectCardSchoolData> GetSchoolEffectBonus (BattleModel model, PlayerSide side, CardSchool school)
	{
		UnitModel character = GetUnit (model, side, BattleController.CharacterSlotIndex);
		if (school == CardSchool.None || character == null || character.isDead || !Unit.HasEquipmentEffects (character, ItemSpecialType.CardSchool)) {
			return null;
		}
		List<int> itemIds = character.equipmentEffects [ItemSpecialType.CardSchool];
		List<ItemEffectCardSchoolData> items = new List<ItemEffectCardSchoolData> ();
		for (int i = 0; i < itemIds.Count; i++) {
			ItemEffectCardSchoolData schoolData = (ItemEffectCardSchoolData)BattleHelper.GetItemEffectData (itemIds [i], false);
			if (schoolData.actionType == ActionType.Effect) {
				items.Add (schoolData);
			}
		}
		return items;
	}

	/// <summary>
	/// Applies the same checks as GetSchoolEffectBonus but keeps the entries whose actionType is
	/// Summon.
	/// </summary>
	public static List<ItemEffectCardSchoolData> GetSchoolSummonBonus (BattleModel model, PlayerSide side, CardSchool school)
	{
		UnitModel character = GetUnit (model, side, BattleController.CharacterSlotIndex);
		if (school == CardSchool.None || character == null || character.isDead || !Unit.HasEquipmentEffects (character, ItemSpecialType.CardSchool)) {
			return null;
		}
		List<int> itemIds = character.equipmentEffects [ItemSpecialType.CardSchool];
		List<ItemEffectCardSchoolData> items = new List<ItemEffectCardSchoolData> ();
		for (int i = 0; i < itemIds.Count; i++) {
			ItemEffectCardSchoolData schoolData = (ItemEffectCardSchoolData)BattleHelper.GetItemEffectData (itemIds [i], false);
			if (schoolData.actionType == ActionType.Summon) {
				items.Add (schoolData);
			}
		}
		return items;
	}
	
	/// <summary>
	/// Adds modifiers to the card's base mana cost: those from items on the character's own side,
	/// looked up as TeamTarget.Player, and those from the opposing side, looked up as
	/// TeamTarget.Enemy. The sum is then rounded and clamped between 0 and the character's max
	/// mana. Example: base 5, an own-side -2 and an enemy +3 give 6, which a max mana of 4 cuts to
	/// 4.
	/// </summary>
	public static double GetCharacterCardManacost (BattleModel model, UnitModel character, BattleActionInfo actionInfo, BattleCardInfo card)
	{
		double cost = actionInfo.manaCost;
		
		cost += CalculateCharacterSpecialBonusManacost (model, character.side, TeamTarget.Player, actionInfo, card);
		cost += CalculateCharacterSpecialBonusManacost (model, GetOppositeSide (character.side), TeamTarget.Enemy, actionInfo, card);

		cost = BattleHelper.RoundDouble (cost);
		cost = BattleHelper.Clamp (cost, 0, Unit.GetMpMax (character));
		return cost;
	}
	
	/// <summary>
	/// Sums the factor of each ChangeManacost item on the side's living units that applies to this
	/// card. An item applies when its school is None or matches the card's school, and its
	/// teamTarget is All or equals team. If its cardTypeTarget is Creature or Spell, it must also
	/// match the card type; other cardTypeTarget values do not filter.
	/// </summary>
	static double CalculateCharacterSpecialBonusManacost (BattleModel model, PlayerSide side, TeamTarget team, BattleActionInfo actionInfo, BattleCardInfo card)
	{
		double cost = 0;
		UnitModel[] units = GetSpawnPoints (model, side);
		foreach (UnitModel unit in units) {
			if (unit == null || unit.isDead || !Unit.HasEquipmentEffects (unit, ItemSpecialType.ChangeManacost)) {
				continue;
			}
			List<int> itemIds = unit.equipmentEffects [ItemSpecialType.ChangeManacost];
			for (int i = 0; i < itemIds.Count; i++) {
				ItemEffectChangeManacostData manacostData = (ItemEffectChangeManacostData)BattleHelper.GetItemEffectData (itemIds [i], false);
				if (manacostData.cardSchool != CardSchool.None && card.cardSchool != manacostData.cardSchool) {
					continue;
				}
				if (manacostData.teamTarget != TeamTarget.All && manacostData.teamTarget != team) {
					continue;
				}
				switch (manacostData.cardTypeTarget) {
				case CardTypeTarget.Creature:
					if (card.cardType != CardType.Creature) {
						// Inside a switch within a loop, continue moves on to the next item, so
						// this factor is skipped.
						continue;
					}
					break;
				case CardTypeTarget.Spell:
					if (card.cardType != CardType.Spell) {
						continue;
					}
					break;
				}
				cost += manacostData.factor;
			}
		}
		return cost;
	}
	
	/// <summary>
	/// Reorders a side's deck in place. While a tutorial is active, the deck is instead overwritten
	/// with fixed tutorial cards, and the player side uses the first or second list depending on
	/// firstTutorBattle. Each fixed list must be at least as long as the deck, because every deck
	/// index is read from it.
	/// </summary>
	public static void ShuffleCardsDeck (BattleModel model, PlayerSide side)
	{
		int[] array = (side == PlayerSide.Player) ? model.playerCards : model.enemyCards;
		if (TutorialManager.Instance.IsTutorialActive () && side == PlayerSide.Player) {
			for (int i = 0; i < array.Length; i++) {
				if (TutorialManager.Instance.firstTutorBattle) {
					array [i] = BattleController._tutorPlayerCards [i];
				} else {
					array [i] = BattleController._tutorSecondPlayerCards [i];
				}
			}
		} else if (TutorialManager.Instance.IsTutorialActive () && side == PlayerSide.Enemy) {
			for (int i = 0; i < array.Length; i++) {
				array [i] = BattleController._tutorEnemyCards [i];
			}
		} else {
			// Walks from the end of the deck down to slot 1. At each step it swaps slot i-1 with a
			// slot drawn by BattleHelper.RandomRange(model, 0, i).
			for (int i = array.Length; i > 1; i--) {
				int randIndex = BattleHelper.RandomRange (model, 0, i);
				int buff = array [randIndex];
				array [randIndex] = array [i - 1];
				array [i - 1] = buff;
			}
		}
	}

	/// <summary>
	/// Swaps the card at the side's current card index with one drawn from position 3 upward, which
	/// sends the old card deeper into the deck. The card index itself is not advanced here.
	/// </summary>
	public static void RequestNewCard (BattleModel model, PlayerSide side)
	{
		int[] cardsArray = (side == PlayerSide.Player) ? model.playerCards : model.enemyCards;
		int cardIndex = (side == PlayerSide.Player) ? model.playerCardIndex : model.enemyCardIndex;
		int newCardIndex = BattleHelper.RandomRange (model, 3, cardsArray.Length);
		int buff = cardsArray [newCardIndex];
		cardsArray [newCardIndex] = cardsArray [cardIndex];
		cardsArray [cardIndex] = buff;

		if (!TutorialManager.Instance.IsTutorialActive ()) {
			return;
		}
		// During a tutorial, the next fixed card is then written into slot 0. The side's tutorial
		// index advances and wraps to 0 at the end: with 4 tutorial cards and a stored index of 3,
		// the card at index 0 is used and 0 is stored.
		int[] tutorial = (side == PlayerSide.Player) ? (TutorialManager.Instance.firstTutorBattle ? BattleController._tutorPlayerCards : BattleController._tutorSecondPlayerCards) : BattleController._tutorEnemyCards;
		var tutorialIndex = (side == PlayerSide.Player) ? model._tutorPlayerCardIndex : model._tutorEnemyCardIndex;
		tutorialIndex++;
		if (tutorialIndex >= tutorial.Length) {
			tutorialIndex = 0;
		}
		cardsArray [0] = tutorial [tutorialIndex];
		if (side == PlayerSide.Player) {
			model._tutorPlayerCardIndex = tutorialIndex;
		} else {
			model._tutorEnemyCardIndex = tutorialIndex;
		}
	}

	public static int GetCurrentCard (BattleModel model, PlayerSide side)
	{
		int[] array = (side == PlayerSide.Player) ? model.playerCards : model.enemyCards;
		return (side == PlayerSide.Player) ? array [model.playerCardIndex] : array [model.enemyCardIndex];
	}

	/// <summary>
	/// Frees the unit's slot and moves every other unit on that side with a higher priority down by
	/// one, except the unit in the character slot. Example: priorities 1, 2 and 3 with 2 removed
	/// become 1 and 2. An id that is not found is only logged. The turn queue is left as it is;
	/// RemoveUnitFromTurn handles that.
	/// </summary>
	public static void RemoveUnit (BattleModel model, PlayerSide unitSide, int unitId)
	{
		UnitModel currUnit = Player.GetUnitByInstanceId (model, unitSide, unitId);
		if (currUnit == null) {
			BattleHelper.Log ("Unit was already removed: side = " + unitSide + " id = " + unitId);
			return;
		}
		BattleHelper.Log (Unit.GetUnitDebugName (currUnit) + " was removed from battle.");
		UnitModel[] spawnPoints = GetSpawnPoints (model, currUnit.side);
		for (int i = 0; i < spawnPoints.Length; i++) {
			UnitModel spawnUnit = spawnPoints [i];
			if (spawnUnit == null) {
				continue;
			}
			if (spawnUnit.instanceId == currUnit.instanceId) {
				spawnPoints [i] = null;
			} else if (spawnUnit.priority > currUnit.priority && i != BattleController.CharacterSlotIndex) {
				spawnUnit.priority--;
			}
		}
	}

	/// <summary>
	/// Removes only the first queue entry equal to the unit; if the unit is not in the queue,
	/// nothing changes.
	/// </summary>
	public static void RemoveUnitFromTurn (BattleModel model, UnitModel unit)
	{
		int idToRemove = -1;
		for (int i = 0; i < model.sideRoundList.Count; i++) {
			if (model.sideRoundList [i].Equals (unit)) {
				idToRemove = i;
				break;
			}
		}
		
		if (idToRemove >= 0) {
			model.sideRoundList.RemoveAt (idToRemove);
		}
	}

	/// <summary>
	/// Keeps only the effects with lifeTime above 0 on each unit of the side, assigning each unit a
	/// new list, then asks the view to redraw that unit's effects. Units whose effects list is null
	/// are skipped and not redrawn.
	/// </summary>
	public static void ClearUnitsUsedEffects (BattleModel model, PlayerSide side)
	{
		UnitModel[] units = GetSpawnPoints (model, side);
		foreach (UnitModel unit in units) {
			if (unit == null || unit.effects == null) {
				continue;
			}
			List<EffectObject> lst = new List<EffectObject> ();
			for (int i = 0; i < unit.effects.Count; i++) {
				EffectObject effect = unit.effects [i];
				if (effect.lifeTime > 0) {
					lst.Add (effect);
				}
			}
			unit.effects = lst;
			SharedGameController.UpdateUnitVisualEffects (unit);
		}
	}
	
}
