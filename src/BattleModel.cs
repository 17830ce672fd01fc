using System.Collections.Generic;

/// <summary>
/// The whole state of one battle. BattleController and the other rule classes read and write it;
/// ticks count from the start of the round, 50 per second.
/// </summary>
public class BattleModel
{
    public RoundState roundState;
    public RoundState nextRoundState;
    public SideTurnState sideTurnState;
    public int roundTick;
    public int roundStateEndTick;
    public int roundCounter;
    /// <summary>
    /// Rounds numbered above this are sudden death rounds.
    /// </summary>
    public int suddenDeathRoundStart;
    public bool isGameOver;

    public uint randomSeed;
    public uint enemySeed;
    public int randomCounter;
    public int playerSysId;
    public int enemySysId;
    public int pForce;
    public int mForce;

    public int unitInstanceIdCounter;
    public UnitModel[] playerSpawnPoints;
    public UnitModel[] enemySpawnPoints;
    /// <summary>
    /// Units still due to act in the current side turn, in order.
    /// </summary>
    public List<UnitModel> sideRoundList;
    public UnitModel activeUnit;

    /// <summary>
    /// Card level uids; the first three are the hand.
    /// </summary>
    public int[] playerCards;
    public int[] enemyCards;
    public int playerCardIndex;
    public int enemyCardIndex;
    public int playerCardTick;
    public int lastCheckedCard;
    public int _tutorPlayerCardIndex;
    public int _tutorEnemyCardIndex;

    public int playerDiscardTick;
    public int enemyDiscardTick;
    public CardDiscardState playerDiscardState;
    public CardDiscardState enemyDiscardState;
    public int playerDiscardStateTick;
    public int enemyDiscardStateTick;

    public double playerInstaKillChance;
    public double enemyInstaKillChance;

    public List<int> comboPlayerCards;
    public List<int> comboEnemyCards;
    public List<ComboInfo> combosToPlay;
    public UnitModel comboActivatorUnit;
}
