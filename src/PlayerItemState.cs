/// <summary>
/// Workshop and charge state of a player item: gear rests in Default; a rune is RuneCharged when
/// full and Default while it decays.
/// </summary>
public enum PlayerItemState
{
    Default,
    OnUpgrade,
    Upgraded,
    RuneCharged
}
