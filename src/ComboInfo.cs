/*
 * Plain data for one combo: its card ids and essential card ids, its target and team, type,
 * family, minimum amount and parameter.
 */
using System.Collections.Generic;

public class ComboInfo
{
    public int uid;
    public string name;
    public string description;
    /// <summary>
    /// Card ids.
    /// </summary>
    public List<int> cards;
    public List<int> essentialCards;
    public ActionTarget target;
    public TeamTarget targetTeam;
    public ComboType type;
    public ComboFamily family;
    public int minAmount;
    public double param;
    public bool sameCards;
}
