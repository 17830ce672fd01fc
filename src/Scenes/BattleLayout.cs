using UnityEngine;

/// <summary>The Battle scene's layout.</summary>
public class BattleLayout : MonoBehaviour
{
}
