/// <summary>
/// Totem Power combo: the shot that flies from the activator to the enemy character, the way the
/// charge flies from a totem to the activator.
/// </summary>
public class TotemPowerShootFx : TotemPowerChargeFx
{
}
