/*
 * Base view for a battle unit. Awake caches the Canvas and AudioSource and then calls the OnAwake
 * hook for subclasses. The attack, hit and death methods here only play their sound clip, and
 * subclasses build the visuals on top. The view holds references to the status effects shown on
 * it: UpdateEffectsUI stops any whose effect the model no longer has, RemoveAllFx stops them all,
 * and ResetUnit clears the references so a pooled instance can be reused. Sorting is applied
 * through the canvas at a fixed offset above the unit's order in layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Random = UnityEngine.Random;
using Spine.Unity;
using Object = System.Object;

[RequireComponent(typeof(AudioSource), typeof(Canvas))]
public class UnitView : MonoBehaviour
{
	public delegate void PlayFxOnUnit(UnitView unit, string fxName);

	/// <summary>
	/// Raised by PlayFxOnTarget with a target and an effect name; whichever handler listens creates
	/// the effect.
	/// </summary>
	public static event PlayFxOnUnit OnPlayFxOnUnit;

    public Dictionary<Int32, Int32> f;
    public string PrefabName { get; set; }
	public string DefaultSortingLayer { get; protected set; }
	public Transform visual;
	public Transform pivotsGroup;
	public UnitPivot[] pivots;
	public ProgressBar hpBar;
    public ParticleSystem bullet;
    public GameObject bulletSlot;
	public AudioClip spawnSound;
    public AudioClip attackSound;
    public AudioClip attackSpecialSound;
    public AudioClip hitSound;
    public AudioClip deathSound;
	public Collider2D sizeCollider;

    /// <summary>
    /// These are the effects currently shown on this unit, where null means none; RemoveAllFx,
    /// UpdateEffectsUI and ResetUnit all set them back to null.
    /// </summary>
    internal BattleFX fxStun;
    internal BattleFX fxShield;
    internal BattleFX fxThorns;
    internal BattleFX fxFury;
    internal BattleFX fxLifesteal;
    internal BattleFX floorFx;
    internal Int32 unitSlotNum;

    public const int DefaultOrderInLayer = -100;
	/// <summary>
	/// The canvas order is the unit's order plus 100, so the default of -100 puts the canvas at
	/// order 0.
	/// </summary>
	protected const int CanvasOrderDelta = 100;

    protected Canvas canvas;
    protected AudioSource audioSource;
    private UnitDebugUI _debugUI;

	private void Awake()
	{
		canvas = GetComponent<Canvas>();
		audioSource = GetComponent<AudioSource>();
		OnAwake();
	}

	private void Start()
	{
		OnStart();
	}

    void OnEnable()
    {
        // The handler is only subscribed while the unit is enabled, so inactive pooled units
        // ignore the debug toggle.
        UIManager.OnShowUnitDebugUI += DebugShowUI;
    }

    void OnDisable()
    {
        UIManager.OnShowUnitDebugUI -= DebugShowUI;
    }

    protected virtual void OnAwake() { }
	protected virtual void OnStart() { }

    public virtual void PlayIdleAnimation(int indexForSwarm = -1) { }
    public virtual void PlayRageAnimation() { }
    public virtual void MoveToTarget(int unitLineId, Vector3 targetPosition, int unitTargetLineId, string targetLayer, Transform[] unitsLines, PlayerSide side, int indexForSwarm = -1) { }
    public virtual void MoveFromTarget(Vector3 initialPosition, Transform[] unitsLines, int indexForSwarm = -1) { }
    public virtual void AddEquipment(Dictionary<ItemType, string> equipment, bool forCharacterPanel = false, bool forPublic = false) { }

    public virtual void StopMovement() { }

    /// <summary>
    /// Every clip plays through the one AudioSource, so starting a sound cuts off any clip that is
    /// still playing.
    /// </summary>
    public virtual void PlayAttackSpecialAnimation(UnitView[] targets, float duration)

    {
        if (attackSpecialSound != null)
        {
            audioSource.clip = attackSpecialSound;
            audioSource.Play();
        }
    }

    public virtual void PlayAttackNormalAnimation(UnitView target, float duration, int indexForSwarm = -1)
    {
        if (attackSound != null)
        {
            audioSource.clip = attackSound;
            audioSource.Play();
        }
    }

    public virtual void PlayHitAnimation(int indexForSwarm = -1)
    {
        if (hitSound != null)
        {
            audioSource.clip = hitSound;
            audioSource.Play();
        }
    }

    public virtual void PlayDeathAnimation(int indexForSwarm = -1)
	{
		if (hpBar != null)
			hpBar.gameObject.SetActive(false);

        if (bullet != null)
        {
            bullet.Stop();
            // DOComplete jumps any running tween on the bullet straight to its end state.
            bullet.transform.DOComplete();
        }

        if (deathSound != null)
        {
            audioSource.clip = deathSound;
            audioSource.Play();
        }

        // Status effects end with death; the shield plays its turn-off, which returns it to the pool.
        RemoveAllFx();
    }

    public virtual void RemoveAllFx()
    {
        if (fxStun != null)
        {
            fxStun.StopFx();
            fxStun = null;
        }
        
        if (fxShield != null)
        {
            // The shield is not completed here, because its turn-off animation ends it. The cast
            // throws InvalidCastException if fxShield is any other BattleFX.
            fxShield.StopFx(false);
            ((BattleFxShield)fxShield).TurnOff();
            fxShield = null;
        }

        if (fxThorns != null)
        {
            fxThorns.StopFx();
            fxThorns = null;
        }

        if (fxFury != null)
        {
            fxFury.StopFx();
            fxFury = null;
        }

        if (fxLifesteal != null)
        {
            fxLifesteal.StopFx();
            fxLifesteal = null;
        }

        if (floorFx != null)
        {
            floorFx.StopFx();
            floorFx = null;
        }
    }

	/// <summary>
	/// Only an initial call records DefaultSortingLayer; later calls move just the canvas.
	/// </summary>
	public virtual void SetRenderLayer(string layer, bool initial)
	{
		if (initial)
		{
			DefaultSortingLayer = layer;
		}
		if (canvas != null)
		{
			canvas.overrideSorting = true;
			canvas.sortingLayerName = layer;
			// GetOrderInLayer is virtual, so a subclass's order also shifts the canvas order.
			canvas.sortingOrder = GetOrderInLayer() + CanvasOrderDelta;
		}
	}

	public virtual int GetOrderInLayer()
	{
		return DefaultOrderInLayer;
	}

	protected virtual void SetOrderInLayer(int order)
	{
		if (canvas != null)
		{
			canvas.sortingOrder = order + CanvasOrderDelta;
		}
	}

	public virtual Boolean IsFlipped()
	{
		return false;
	}

	public virtual void FlipView()
	{
		// Negating pivotsGroup's x scale mirrors every pivot; the hp bar is mirrored separately
		// through its local x position.
		pivotsGroup.transform.localScale = new Vector3(pivotsGroup.transform.localScale.x * -1.0f, pivotsGroup.transform.localScale.y, pivotsGroup.transform.localScale.z);
		FlipHpBar();
	}

	public virtual void ResetUnit()
	{
		// IsFlipped returns false in this class, so only subclasses that report a flip move the hp
		// bar back.
		if (IsFlipped())
			FlipHpBar();

		// Only the references are cleared here; the effects themselves are not stopped.
		fxStun = null;
		fxShield = null;
		fxThorns = null;
		fxFury = null;
		fxLifesteal = null;
		floorFx = null;

		pivotsGroup.localScale = Vector3.one;

		int childCount = visual.childCount;
		// This destroys every child under visual, walking from the last index down to 0.
		for (int i = childCount - 1; i >= 0; i--)
			Destroy(visual.GetChild(i).gameObject);

        InitDebugUI();
        SetViewVisible(true);
	}

	public virtual void SetViewVisible(bool value)
	{
        if (_debugUI != null)
            _debugUI.gameObject.SetActive(GameConfig.ShowUnitDebugUI && value);

		// The spawn sound plays only when the view is being shown.
		if (value && spawnSound != null)
		{
			audioSource.clip = spawnSound;
			audioSource.Play();
		}
	}

	public virtual string GetSortingLayer()
	{
		return null;
	}

	public void UpdateHp(double value, double maxValue, Boolean initial)
	{
		if (hpBar != null)
		{
			if (initial)
				hpBar.InitValues(maxValue, value);
			else
				hpBar.UpdateValues(maxValue, value);
            // The bar is visible only while the unit is damaged: 50 of 100 shows it, and 100 of
            // 100 hides it.
            hpBar.gameObject.SetActive(value < maxValue);
		}

        if (_debugUI != null)
            _debugUI.UpdateHp(value, maxValue);
	}

	public void UpdateMp(double value, double maxValue)
	{
        if (_debugUI != null)
			_debugUI.UpdateMana(value, maxValue);
	}

    public void AddChildText(GameObject text)
    {
        // Text goes on the unit's canvas at the hp bar's position, or at the CenterTop pivot when
        // there is no bar. If that pivot is also missing, GetPivot returns null and this throws.
        text.transform.SetParent(canvas.transform);
        if (hpBar != null)
            text.transform.position = hpBar.transform.position;
        else
            text.transform.position = GetPivot(UnitPivotType.CenterTop).position;
    }

    public void UpdateEffectsUI(UnitModel unit)
    {
        // Each effect is kept only while the model lists an effect of its type: Stun for fxStun,
        // Revenge for fxThorns, Fury for fxFury and Lifesteal for fxLifesteal. A null or empty
        // list stops the effect.
        if(fxStun != null)
        {
            bool needStopStunFx = true;
            if (unit.effects != null && unit.effects.Count != 0)
            {
                for (int i = 0; i < unit.effects.Count; i++)
                {
                    var ef = BattleHelper.GetEffectInfo(unit.effects[i].effectUID);
                    if (ef.type == EffectType.Stun)
                    {
                        needStopStunFx = false;
                        break;
                    }
                }
            }
            if (needStopStunFx)
            {
                fxStun.StopFx();
                fxStun = null;
            }
        }

        // The shield is judged by shieldHitPoints instead: at zero or below it plays its turn-off,
        // as it does in RemoveAllFx.
        if (fxShield != null && unit.shieldHitPoints <= 0)
        {
            fxShield.StopFx(false);
            ((BattleFxShield)fxShield).TurnOff();
            fxShield = null;
        }

        if (fxThorns != null)
        {
            bool needStopThornsFx = true;
            if (unit.effects != null && unit.effects.Count != 0)
            {
                for (int i = 0; i < unit.effects.Count; i++)
                {
                    var ef = BattleHelper.GetEffectInfo(unit.effects[i].effectUID);
                    if (ef.type == EffectType.Revenge)
                    {
                        needStopThornsFx = false;
                        break;
                    }
                }
            }
            if (needStopThornsFx)
            {
                fxThorns.StopFx();
                fxThorns = null;
            }
        }

        if (fxFury!= null)
        {
            bool needStopFuryFx = true;
            if (unit.effects != null && unit.effects.Count != 0)
            {
                for (int i = 0; i < unit.effects.Count; i++)
                {
                    var ef = BattleHelper.GetEffectInfo(unit.effects[i].effectUID);
                    if (ef.type == EffectType.Fury)
                    {
                        needStopFuryFx = false;
                        break;
                    }
                }
            }
            if (needStopFuryFx)
            {
                fxFury.StopFx();
                fxFury = null;
            }
        }

        if (fxLifesteal != null)
        {
            bool needStopLifestealFx = true;
            if (unit.effects != null && unit.effects.Count != 0)
            {
                for (int i = 0; i < unit.effects.Count; i++)
                {
                    var ef = BattleHelper.GetEffectInfo(unit.effects[i].effectUID);
                    if (ef.type == EffectType.Lifesteal)
                    {
                        needStopLifestealFx = false;
                        break;
                    }
                }
            }
            if (needStopLifestealFx)
            {
                fxLifesteal.StopFx();
                fxLifesteal = null;
            }
        }
    }

    public void DebugAttachModel(UnitModel model)
    {
        if (_debugUI != null)
            _debugUI.AttachModel(model);
    }

    public Transform GetPivot(UnitPivotType type)
    {
        // This returns the first pivot of the matching type, or null when none matches.
        for (int i = 0; i < pivots.Length; i++)
        {
            if (pivots[i].type == type)
                return pivots[i].position;
        }
        return null;
    }

    void InitDebugUI()
    {
    }

    void DebugShowUI(bool value)
    {
        if (_debugUI != null)
            _debugUI.gameObject.SetActive(value);
    }

    void FlipHpBar()
    {
        if (hpBar != null)
            hpBar.transform.localPosition = new Vector3(hpBar.transform.localPosition.x * -1.0f, hpBar.transform.localPosition.y, hpBar.transform.localPosition.z);
    }

    protected void PlayFxOnTarget(UnitView target, string fxName)
	{
        if (OnPlayFxOnUnit != null)
            OnPlayFxOnUnit(target, fxName);
	}

    public Vector3 GetViewSize()
    {
        // These are the half-extents of the collider's world bounds.
        return sizeCollider.bounds.extents;
    }

    public Vector3 GetViewPos()
    {
        // The collider centre is taken into local space and its x is mirrored when the unit is
        // flipped, then it is converted back to world space. For example, a local offset of (0.5,
        // 1) becomes (-0.5, 1).
        var localOffset = transform.InverseTransformPoint(sizeCollider.bounds.center);
        localOffset.x *= IsFlipped() ? -1 : 1;
        return transform.TransformPoint(localOffset);
    }

    public virtual void OnAttackEnd()
    {
        // The bullet is stopped and hidden once the attack ends.
        if (bullet != null)
        {
            bullet.Stop();
            bullet.gameObject.SetActive(false);
        }
    }
}
