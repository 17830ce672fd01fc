/*
 * Holds a timestamp with mine, silo and above-silo gold amounts.
 */
using System;

public class GoldSnapshot
{
    public DateTime mineTs;
    public double mineAmount;
    public double siloAmount;
    public double siloGoldAbove;
}
