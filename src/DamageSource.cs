/// <summary>
/// Where a hit came from; the rules pass null for every hit.
/// </summary>
public class DamageSource
{
}
