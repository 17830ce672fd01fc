/// <summary>
/// Serves as a static event hub between battle logic and its views. Logic code calls the wrapper
/// methods, and each wrapper raises its event only when a handler is subscribed, so the same logic
/// runs with no view attached. Handlers on these static events stay registered across battles until
/// removed with -=. GetSyncBody works in the other direction: it builds a per-slot hp and mp
/// snapshot, plus the game outcome, from a BattleModel.
/// </summary>
public static class SharedGameController
{
	public static event UnitAnimationCallback OnPlayUnitAnimation;

	public static event UnitCallback OnUpdateUnitMana;
	public static event UnitCallback OnUpdateUnitHp;
	public static event UnitCallback OnUpdateUnitVisualEffects;
	public static event UnitCallback OnRemoveUnit;
	public static event UnitCallback OnStopUnitMovement;
	public static event UnitCallback OnPlayRageAnimation;
	public static event UnitCallback OnUpdateUnitManaregen;
	
	/// <summary>
	/// Each of these events carries the unit, the amount changed and whether it was a critical hit.
	/// </summary>
	public static event ChangeUnitStats OnUnitReceivedHeal;
	public static event ChangeUnitStats OnUnitReceivedDamage;
	public static event ChangeUnitStats OnUnitReceivedMana;
	
	/// <summary>
	/// Both movement events share the MoveUnit signature; the move-back event passes a null target.
	/// </summary>
	public static event MoveUnit OnMoveUnitToTarget;
	public static event MoveUnit OnMoveUnitFromTarget;
	public static event DisplayUnitMessage OnDisplayUnitMessage;
	public static event SpawnNewUnit OnSpawnUnit;
	public static event NewRound OnNewRoundEvent;
	public static event Callback OnShowTextEvent;
	public static event UpdateCardView OnUpdateCardViewEvent;
	public static event UpdateAllDeckView OnUpdateAllDeckViewEvent;
	public static event CallbackBool OnEnablePlayerCardEvent;
	public static event ShowUnitView OnShowUnitView;
	public static event PlayFxOnUnit OnPlayFxOnUnit;
	public static event GetFxOnUnit OnGetFxOnUnit;
	public static event PlayStunFxOnUnit OnPlayStunFxOnUnit;
	public static event PlayShieldFxOnUnit OnPlayShieldFxOnUnit;
	public static event PlayChainLightFxOnUnit OnPlayChainLightFxOnUnit;
	public static event UnitAnimationAttackNormal OnUnitAnimationAttackNormal;
	public static event UnitAnimationAttackSpecial OnUnitAnimationAttackSpecial;
	public static event RuneUsed OnRuneUsed;
	public static event UpdateTurnTimerDelegate OnUpdateTurnTimerEvent;

	public static event PlayComboEffectOnUnit OnPlayComboEffect;
	public static event PlayComboName OnPlayComboNameEffect;

	/// <summary>
	/// Each wrapper checks its event for null before raising it, because raising an event with no
	/// handlers would throw a NullReferenceException.
	/// </summary>
	public static void PlayUnitStateAnimation (UnitModel unit, UnitAnimationState state)
	{
		if (OnPlayUnitAnimation != null) {
			OnPlayUnitAnimation (unit, state);
		}
	}
	
	public static void PlayUnitAttackNormalAnimation (UnitModel unit, UnitModel target, int durationInTicks, int indexForSwarm)
	{
		if (OnUnitAnimationAttackNormal != null) {
			OnUnitAnimationAttackNormal (unit, target, durationInTicks, indexForSwarm);
		}
	}
	
	public static void PlayUnitAttackSpecialAnimation (UnitModel unit, UnitModel[] targets, int durationInTicks)
	{
		if (OnUnitAnimationAttackSpecial != null) {
			OnUnitAnimationAttackSpecial (unit, targets, durationInTicks);
		}
	}
	
	public static void UseRune (BattleModel model, UnitModel unit, ItemSpecialType runeType)
	{
		if (OnRuneUsed != null) {
			OnRuneUsed (model, unit, runeType);
		}
	}

	public static void UpdateUnitMana (UnitModel unitModel)
	{
		if (OnUpdateUnitMana != null) {
			OnUpdateUnitMana (unitModel);
		}
	}
	
	/// <summary>
	/// Mana regen updates are raised only for characters; calls for other units are dropped even
	/// when handlers exist.
	/// </summary>
	public static void UpdateManaRegen (UnitModel unitModel)
	{
		if (OnUpdateUnitManaregen != null && Unit.IsCharacter (unitModel)) {
			OnUpdateUnitManaregen (unitModel);
		}
	}

	public static void UpdateUnitHp (UnitModel unitModel)
	{
		if (OnUpdateUnitHp != null) {
			OnUpdateUnitHp (unitModel);
		}
	}
	
	public static void UnitReceivedDamage (UnitModel unitModel, double dmg, bool crit)
	{
		if (OnUnitReceivedDamage != null) {
			OnUnitReceivedDamage (unitModel, dmg, crit);
		}
	}
	
	public static void UnitReceivedHeal (UnitModel unitModel, double value, bool crit)
	{
		if (OnUnitReceivedHeal != null) {
			OnUnitReceivedHeal (unitModel, value, crit);
		}
	}
	
	/// <summary>
	/// Mana gains and losses share OnUnitReceivedMana. Gains pass the value as given, and
	/// UnitReceivedManaDec negates it, so a loss of 5 arrives as -5 and handlers tell the two apart
	/// by sign.
	/// </summary>
	public static void UnitReceivedManaInc (UnitModel unitModel, double value, bool crit = false)
	{
		if (OnUnitReceivedMana != null) {
			OnUnitReceivedMana (unitModel, value, crit);
		}
	}

	public static void UnitReceivedManaDec (UnitModel unitModel, double value, bool crit = false)
	{
		if (OnUnitReceivedMana != null) {
			OnUnitReceivedMana (unitModel, -value, crit);
		}
	}

	public static void MoveUnitToTarget (UnitModel unit, UnitModel target)
	{
		if (OnMoveUnitToTarget != null) {
			OnMoveUnitToTarget (unit, target);
		}
	}

	/// <summary>
	/// Because the target is null here, handlers of OnMoveUnitFromTarget must accept a null second
	/// argument.
	/// </summary>
	public static void MoveUnitFromTarget (UnitModel unit)
	{
		if (OnMoveUnitFromTarget != null) {
			OnMoveUnitFromTarget (unit, null);
		}
	}

	public static void StopUnitMovement (UnitModel unit)
	{
		if (OnStopUnitMovement != null) {
			OnStopUnitMovement (unit);
		}
	}
	
	/// <summary>
	/// Messages for dead units are dropped before the handler check, so no view ever shows text
	/// over a dead unit.
	/// </summary>
	public static void DisplayUnitActionInfo (UnitModel unit, string text, string additionalText = null)
	{
		if (unit.isDead) {
			return;
		}
		if (OnDisplayUnitMessage != null) {
			OnDisplayUnitMessage (unit, text, additionalText);
		}
	}

	public static void UpdateUnitVisualEffects (UnitModel unit)
	{
		if (OnUpdateUnitVisualEffects != null) {
			OnUpdateUnitVisualEffects (unit);
		}
	}
	
	public static void SpawnUnit (UnitModel unitModel, string prefabName)
	{
		if (OnSpawnUnit != null) {
			OnSpawnUnit (unitModel, prefabName);
		}
	}

	public static void NewRoundStarted (int roundNum)
	{
		if (OnNewRoundEvent != null) {
			OnNewRoundEvent (roundNum);
		}
	}

	public static void EnablePlayerCard (bool value)
	{
		if (OnEnablePlayerCardEvent != null) {
			OnEnablePlayerCardEvent (value);
		}
	}

	public static void ShowBattleText (string text)
	{
		if (OnShowTextEvent != null) {
			OnShowTextEvent (text);
		}
	}
	
	public static void UpdatePlayerCardInfo (int cardUid, int index)
	{
		if (OnUpdateCardViewEvent != null) {
			OnUpdateCardViewEvent (cardUid, index);
		}
	}
	
	public static void UpdateAllCardsView ()
	{
		if (OnUpdateAllDeckViewEvent != null) {
			OnUpdateAllDeckViewEvent ();
		}
	}
	
	public static void RemoveUnit (UnitModel unit)
	{
		if (OnRemoveUnit != null) {
			OnRemoveUnit (unit);
		}
	}
	
	public static void EnableUnitView (UnitModel unit, bool value)
	{
		if (OnShowUnitView != null) {
			OnShowUnitView (unit, value);
		}
	}
	
	public static void PlayFx (UnitModel unit, string fxName)
	{
		if (OnPlayFxOnUnit != null) {
			OnPlayFxOnUnit (unit, fxName);
		}
	}
	
	public static void GetFx (UnitModel unit, string fxName, UnitModel targetForFx)
	{
		if (OnGetFxOnUnit != null) {
			OnGetFxOnUnit (unit, fxName, targetForFx);
		}
	}

	public static void PlayStunFx (UnitModel unit, string fxName, int delayInTicks)
	{
		if (OnPlayStunFxOnUnit != null) {
			OnPlayStunFxOnUnit (unit, fxName, delayInTicks);
		}
	}
	
	public static void PlayShieldFx (UnitModel unit, string fxName, int delayInTicks)
	{
		if (OnPlayShieldFxOnUnit != null) {
			OnPlayShieldFxOnUnit (unit, fxName, delayInTicks);
		}
	}
	
	public static void PlayChainLightFx (UnitModel prevUnit, UnitModel currUnit, string fxName)
	{
		if (OnPlayChainLightFxOnUnit != null) {
			OnPlayChainLightFxOnUnit (prevUnit, currUnit, fxName);
		}
	}

	/// <summary>
	/// fxName defaults to null and is passed to handlers unchanged.
	/// </summary>
	public static void PlayComboEffect (UnitModel[] fromUnits, UnitModel[] toUnits, ComboInfo combo, string fxName = null)
	{
		if (OnPlayComboEffect != null) {
			OnPlayComboEffect (fromUnits, toUnits, combo, fxName);
		}
	}

	public static void PlayComboNameEffect (string comboName)
	{
		if (OnPlayComboNameEffect != null) {
			OnPlayComboNameEffect (comboName);
		}
	}

	public static void PlayRageAnimation (UnitModel unit)
	{
		if (OnPlayRageAnimation != null) {
			OnPlayRageAnimation (unit);
		}
	}

	public static void UpdateTurnTimer (int seconds)
	{
		if (OnUpdateTurnTimerEvent != null) {
			OnUpdateTurnTimerEvent (seconds);
		}
	}

	/// <summary>
	/// Builds the sync snapshot with one entry per spawn slot on each side. The winner flags are
	/// computed only once model.isGameOver is set; before that, both are false.
	/// </summary>
	public static BattleVO GetSyncBody (BattleModel model)
	{
		BattleVO vo = new BattleVO ();
		vo.playerSpawnPoints = GetUnitsVO (model.playerSpawnPoints);
		vo.enemySpawnPoints = GetUnitsVO (model.enemySpawnPoints);
		if (model.isGameOver) {
			vo.playerWon = BattleController.IsPlayerWon (model);
			vo.noWinner = BattleController.IsNoWinner (model);
		} else {
			vo.playerWon = false;
			vo.noWinner = false;
		}
		return vo;
	}

	/// <summary>
	/// Keeps slot positions: an empty slot gives null at the same index. An occupied slot, dead or
	/// not, gives a new UnitVO with only hp and mp copied.
	/// </summary>
	static UnitVO[] GetUnitsVO (UnitModel[] units)
	{
		UnitVO[] list = new UnitVO[units.Length];
		for (int i = 0; i < units.Length; i++) {
			UnitModel unit = units [i];
			if (unit == null) {
				list [i] = null;
				continue;
			}
			UnitVO unitVo = new UnitVO ();
			unitVo.hp = unit.hp;
			unitVo.mp = unit.mp;
			list [i] = unitVo;
		}
		return list;
	}

	public static int GetVersionCode ()
	{
		return 1;
	}
	
	/// <summary>
	/// The delegate types below set the handler signatures for the events above, and several events
	/// share one type, such as UnitCallback.
	/// </summary>
	public delegate void DisplayUnitMessage (UnitModel unit, string msg, string additionalText);

	public delegate void Callback (string text);

	public delegate void CallbackBool (bool value);

	public delegate void SpawnNewUnit (UnitModel unitModel, string prefabName);

	public delegate void NewRound (int round);

	public delegate void UpdateCardView (int cardUid, int index);

	public delegate void UpdateAllDeckView ();
	
	public delegate void MoveUnit (UnitModel unit, UnitModel target);

	/// <summary>
	/// For mana events, value is negative on a loss and positive on a gain.
	/// </summary>
	public delegate void ChangeUnitStats (UnitModel unitModel, double value, bool crit);

	public delegate void UnitCallback (UnitModel unitModel);

	public delegate void ShowUnitView (UnitModel unit, bool value);
	
	public delegate void UnitAnimationCallback (UnitModel unit, UnitAnimationState state);
	
	public delegate void PlayFxOnUnit (UnitModel unit, string fxName);

	public delegate void GetFxOnUnit (UnitModel unit, string fxName, UnitModel targetForFx);
	
	public delegate void PlayStunFxOnUnit (UnitModel unit, string fxName, int delayInTicks);
	
	public delegate void PlayShieldFxOnUnit (UnitModel unit, string fxName, int delayInTicks);
	
	public delegate void PlayChainLightFxOnUnit (UnitModel prevUnit, UnitModel currUnit, string fxName);
	
	public delegate void UnitAnimationAttackNormal (UnitModel unit, UnitModel target, int durationInTicks, int indexForSwarm);

	public delegate void UnitAnimationAttackSpecial (UnitModel unit, UnitModel[] targets, int durationInTicks);

	public delegate void RuneUsed (BattleModel model, UnitModel unit, ItemSpecialType runeType);

	public delegate void UpdateTurnTimerDelegate (int seconds);

	public delegate void PlayComboEffectOnUnit (UnitModel[] fromUnits, UnitModel[] toUnits, ComboInfo combo, string fxName);

	public delegate void PlayComboName (string comboName);
}
