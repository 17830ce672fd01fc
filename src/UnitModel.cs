using System.Collections.Generic;

/// <summary>
/// One unit on the field: a character (slot 0) or a summoned creature.
/// </summary>
public class UnitModel
{
    public int instanceId;
    public PlayerSide side;
    public int slotId;
    public int priority;
    public string animationName;
    public string spawnAnimation;
    /// <summary>
    /// The card id the unit came from: 0 for a character, -1 for an unknown card.
    /// </summary>
    public int creatureCardId;
    public CardSchool school;
    public bool isTank;
    public bool hasNormalAttack;
    public bool attackTillTheEnd;
    public double manaCost;

    public double hp;
    public double hpMax;
    public double hpDefault;
    public double hpRegeneration;
    public double mp;
    public double mpMax;
    public double manaRegeneration;
    public double damage;
    public double damageDefault;
    public double critChance;
    public double critMultiplier;
    public double avoidChance;
    public double precisionValue;

    public double bonusDamage;
    public double bonusCritChance;
    public double bonusAvoidChance;
    public double effDamage;
    public double effCritChance;
    public double effCritMultiplier;
    public double effAvoidChance;
    public double effManaRegen;
    public double latestEffManaRegen;

    public List<EffectObject> effects;
    public Dictionary<ItemSpecialType, List<int>> equipmentEffects;

    public UnitState state;
    public int stateEndTick;
    public UnitTurnState turnState;
    public int stateTurnEndTick;
    public UnitMoveState moveState;
    public int stateMoveEndTick;

    public bool isDead;
    public bool isStunned;
    public bool isFreeSpecial;
    public bool isSpecialAttack;
    public bool willAttackAfterSpecial;
    public bool freeRepeatSpecial;

    public int shieldHitPoints;
    public UnitModel[] targets;
    public int activeTargetIndex;
    public int specialActionUID;
    public int deathActionUID;
    /// <summary>
    /// Creatures in a swarm unit; the views treat -1 as "not a swarm".
    /// </summary>
    public int swarmCreaturesAmount;
    public int swarmCreaturesReady;
}
