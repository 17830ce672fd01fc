/*
 * Static helpers used across the game: enum parsing with a fallback value, conversions between
 * DateTime and Unix-epoch timestamps, localized duration text, camp sprite paths, lowercase-hex
 * MD5 and SHA-256 digests, card description text, and linear/decibel volume conversion.
 * CreateCardDescription does most of the work. It walks an action, its effects, its creature's
 * death and special actions and the creature's equipment effects, and records placeholder-to-text
 * pairs in a dictionary. It then substitutes every pair into the format string in one final pass.
 * The only shared state is the read-only UTC epoch used by all the date methods.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using I2.Loc;
using UnityEngine;

public static class GameHelper
{

    private const string fmtDamage = "@damage";
    private const string fmtHealPoints = "@healPoints";
    private const string fmtPrecision = "@precision";
    private const string fmtManaBurn = "@manaBurn";
    private const string fmtChance = "@chance";
    private const string fmtOverChance = "@overChance";


    private const string fmtUnitHpRegen = "@unit.hpRegen";


    /// <summary>
    /// Per-effect tokens for the action's own effects list, indexed by the effect's position.
    /// </summary>
    private const string fmtEffectCritChance = "@effect{0}.critChance";
    private const string fmtEffectCritMultiplier = "@effect{0}.critMultiplier";
    private const string fmtEffectDamage = "@effect{0}.damage";
    private const string fmtEffectDamageClear = "@effect{0}.damageClear";
    private const string fmtEffectLifetime = "@effect{0}.lifetime";

    /// <summary>
    /// Tokens for effects of the creature's special action, indexed by effect position in that
    /// action.
    /// </summary>
    private const string fmtUnitEffLifetime = "@unit.effect{0}.lifetime";
    private const string fmtUnitEffDamage = "@unit.effect{0}.damage";
    private const string fmtUnitEffHealPoints = "@unit.effect{0}.healPoints";
    private const string fmtUnitEffCritChance = "@unit.effect{0}.critChance";
    private const string fmtUnitEffCritValue = "@unit.effect{0}.critMultiplier";
    private const string fmtUnitEffAvoidChance = "@unit.effect{0}.avoidChance";
    private const string fmtUnitEffManaPoints = "@unit.effect{0}.manaPoints";
    private const string fmtUnitEffStunChance = "@unit.effect{0}.stunChance";


    private const string fmtUnitActionHealPoints = "@unit.special.healPoints";
    private const string fmtUnitActionManaBurn = "@unit.special.manaBurn";
    private const string fmtUnitActionDamage = "@unit.special.Damage";
    private const string fmtUnitSpecialActionDamage = "@unit.special.damage";

    /// <summary>
    /// Tokens for equipment special effects, indexed by the equipment effect's position in the
    /// creature's list.
    /// </summary>
    private const string fmtUnitItemSpecialRageDamage = "@unit.item{0}.rageDamage";
    private const string fmtUnitItemSpecialRageCritChance = "@unit.item{0}.rageCritChance";
    private const string fmtUnitItemSpecialRageAvoidChance = "@unit.item{0}.rageAvoidChance";
    private const string fmtUnitItemSpecialMEchoeChance = "@unit.item{0}.mEchoeChance";
    private const string fmtUnitItemSpecialMImmunityChance = "@unit.item{0}.mImmunityChance";
    private const string fmtUnitItemSpecialMImmunitySchool = "@unit.item{0}.mImmunitySchool";
    private const string fmtUnitItemSpecialShieldChance = "@unit.item{0}.mShieldChance";
    private const string fmtUnitItemSpecialRevengeDamage = "@unit.item{0}.revengeDamage";
    private const string fmtUnitItemSpecialDmgDamage = "@unit.item{0}.dmgDamage";
    private const string fmtUnitItemSpecialDmgLifeSteal = "@unit.item{0}.dmgLifeSteal";
    private const string fmtUnitItemSpecialDmgManaBurn = "@unit.item{0}.dmgManaBurn";
    private const string fmtUnitItemSpecialDmgEffChance = "@unit.item{0}.dmgEffectsChance";
    private const string fmtUnitItemSpecialDmgPrecision = "@unit.item{0}.dmgPrecision";
    private const string fmtUnitItemSpecialCMFactor = "@unit.item{0}.cmFactor";



    /// <summary>
    /// Tokens for sub-effects of damage-type equipment: {0} is the equipment index and {1} is the
    /// sub-effect index.
    /// </summary>
    private const string fmtUnitItemEffLifetime = "@unit.item{0}.effect{1}.lifetime";
    private const string fmtUnitItemEffDamage = "@unit.item{0}.effect{1}.damage";
    private const string fmtUnitItemEffHealPoints = "@unit.item{0}.effect{1}.healPoints";
    private const string fmtUnitItemEffCritChance = "@unit.item{0}.effect{1}.critChance";
    private const string fmtUnitItemEffCritValue = "@unit.item{0}.effect{1}.critMultiplier";
    private const string fmtUnitItemEffAvoidChance = "@unit.item{0}.effect{1}.avoidChance";
    private const string fmtUnitItemEffManaPoints = "@unit.item{0}.effect{1}.manaPoints";
    private const string fmtUnitItemEffStunChance = "@unit.item{0}.effect{1}.stunChance";

    /// <summary>
    /// Text that GenerateVKAuthKey puts before and after the player id before hashing.
    /// </summary>
    private const string VK_SECRET_KEY = "<VK_AUTH_KEY_PREFIX>";
    private const string MY_USER_RIDS = "<VK_AUTH_KEY_SUFFIX>";

    /// <summary>
    /// Enum.Parse throws on null, empty or unknown names, and the catch turns every such failure
    /// into defaultType. Numeric strings still parse, even to values that have no named member.
    /// </summary>
    public static T ParseEnum<T>(string value, T defaultType, bool ignoreCase = true) where T : struct
    {
        try
        {
            return (T)Enum.Parse(typeof(T), value, ignoreCase);
        }
        catch
        {
            return defaultType;
        }
    }

    public static System.DateTime Epoch { get { return _epoch; } }

    /// <summary>
    /// All timestamps in this class count from midnight, 1 January 1970 UTC. Results therefore
    /// carry DateTimeKind.Utc.
    /// </summary>
    static readonly System.DateTime _epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Reads milliseconds since the epoch, so "1000" gives 00:00:01 UTC on the epoch day.
    /// Double.TryParse uses the current culture, so decimal separators follow the device locale.
    /// Unparseable text gives DateTime.MinValue rather than an exception.
    /// </summary>
    public static DateTime ParseDateTime(string value)
    {
        double m;
        if (System.Double.TryParse(value, out m))
        {
            return _epoch.AddMilliseconds(m);
        }
        return System.DateTime.MinValue;
    }

    /// <summary>
    /// Accepts any object by parsing its ToString() text. Both null input and unparseable text give
    /// null instead of MinValue.
    /// </summary>
    public static DateTime? ParseDateTimeOrNull(object value)
    {
        if (value != null)
        {
            double m;
            if (System.Double.TryParse(value.ToString(), out m))
            {
                return _epoch.AddMilliseconds(m);
            }
        }
        return null;
    }

    /// <summary>
    /// Takes whole seconds only: "1.5" or a value beyond Int32 range fails to parse and gives
    /// DateTime.MinValue.
    /// </summary>
    public static DateTime ParseDateTimeFromSeconds(string value)
    {
        int sec;
        if (System.Int32.TryParse(value, out sec))
        {
            return _epoch.AddSeconds(sec);
        }
        return System.DateTime.MinValue;
    }

    public static DateTime ParseDateTime(double timestampMs)
    {
        return _epoch.AddMilliseconds(timestampMs);
    }

    /// <summary>
    /// Reverse of ParseDateTime(double), rounded to whole milliseconds. DateTime subtraction
    /// ignores Kind, so a local time is measured as if it were UTC.
    /// </summary>
    public static double DateTimeToTimestamp(System.DateTime time)
    {
        return System.Math.Round(time.Subtract(_epoch).TotalMilliseconds);
    }

    /// <summary>
    /// The result has two units at most: days and hours, hours and minutes, minutes and seconds, or
    /// seconds alone. The largest nonzero unit picks the branch. Each localized format receives the
    /// larger unit, the delimiter and the smaller unit as {0}, {1} and {2}.
    /// </summary>
    public static string TimeSpanToString(TimeSpan time, string delim = ":")
    {
        // Rounds to the nearest whole second before the units are read. For example, 59 min 59.6 s
        // becomes 1 h 0 min 0 s and takes the hours branch. Math.Round's default sends exact
        // halves to the even second.
        time = new TimeSpan((long) System.Math.Round(1.0d*time.Ticks/1e7)*10000000L);
        string dtime;
        if (time.Days > 0)
        {
            dtime = string.Format(ScriptLocalization.Get("timeFmt_dh"), time.Days, delim, time.Hours);
        }
        else if (time.Hours > 0)
        {
            dtime = string.Format(ScriptLocalization.Get("timeFmt_hm"), time.Hours, delim, time.Minutes);
        }
        else if (time.Minutes > 0)
        {
            dtime = string.Format(ScriptLocalization.Get("timeFmt_ms"), time.Minutes, delim, time.Seconds);
        }
        else
        {
            dtime = string.Format(ScriptLocalization.Get("timeFmt_s"), time.Seconds);
        }

        return dtime;
    }

    /// <summary>
    /// Level 3 with full set gives "Sprites/Camp/Silo/Silo_3_F", and with full unset gives
    /// "Silo_3_E".
    /// </summary>
    public static string GetPathSiloSprite(int level, bool full)
    {
        return string.Format("Sprites/Camp/Silo/Silo_{0}_{1}",level, full ? "F" : "E");
    }

    public static string GetPathMineSprite(int level)
    {
        return string.Format("Sprites/Camp/Mine/Mine{0}", level);
    }

    public static string GetPathWorkshopSprite(int level)
    {
        return string.Format("Sprites/Camp/Workshop/Workshop{0}", level);
    }

    public static string GetPathMasterCardSprite(int level)
    {
        return string.Format("Sprites/Camp/MasterCard/MasterCard{0}", level);
    }

    /// <summary>
    /// Concatenates the prefix constant, the current player profile id and the suffix constant,
    /// then returns the MD5 of that string as 32 lowercase hex characters. It requires
    /// SocialInterface.Instance.playerProfile to be set.
    /// </summary>
    public static string GenerateVKAuthKey()
    {
        string key = VK_SECRET_KEY + SocialInterface.Instance.playerProfile.id + MY_USER_RIDS;
        return md5_hash(key);
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of value and writes each byte as two lowercase hex digits, so the
    /// result is always 32 characters.
    /// </summary>
    public static string md5_hash(string value)
    {
        using MD5 _md5 = MD5.Create();
        byte[] _value = Encoding.UTF8.GetBytes(value);
        byte[] hash = _md5.ComputeHash(_value);

        StringBuilder sBuilder = new StringBuilder();

        for (int i = 0; i < hash.Length; i++)
        {
            sBuilder.Append(hash[i].ToString("x2"));
        }
        return sBuilder.ToString();
    }

    /// <summary>
    /// Same encoding and hex format as md5_hash, but with SHA-256, giving 64 characters.
    /// </summary>
    public static string sha256_hash(string value)
    {
        StringBuilder sb = new StringBuilder();

        using (SHA256 hash = SHA256Managed.Create())
        {
            Encoding enc = Encoding.UTF8;
            byte[] result = hash.ComputeHash(enc.GetBytes(value));

            foreach (byte b in result)
                sb.Append(b.ToString("x2"));
        }

        return sb.ToString();
    }
    


    /// <summary>
    /// Shows the magnitude of value as a whole number, with % when usePercents is set. When upValue
    /// is larger than that magnitude, the difference is appended in green. For example, (30, 45)
    /// gives "30 &lt;#1FFF0DFF&gt;+15&lt;/color&gt;", and (30, 0) gives just "30".
    /// </summary>
    private static string FormatActionProperty(double value, double upValue, bool usePercents = false)
    {
        // Only value is made positive; upValue keeps its sign. A negative upValue, or 0 when there
        // is no upgrade, therefore never produces the green bonus.
        if (value < 0)
        {
            value = -value;
        }
        string str = string.Format((!usePercents ? "{0:F0}" : "{0:F0}%"), value);
        if (upValue > value)
        {
            str = string.Format("{0} <#1FFF0DFF>+{1:F0}</color>", str, upValue - value);
        }
        return str;
    }

    /// <summary>
    /// Builds a card's text by replacing placeholder tokens in format with formatted values from
    /// action. When upAction is given, each value also shows how much it grows in upAction.
    /// upAction must mirror action's structure: same effect counts, a creatureInfo whenever action
    /// has one, and equipment effects of the same special types in the same order. It is indexed
    /// and cast in step with action.
    /// </summary>
    public static string CreateCardDescription(BattleActionInfo action, string format, BattleActionInfo upAction = null)
    {
        // Null or empty format comes back unchanged, and action is not read.
        if (string.IsNullOrEmpty(format))
            return format;
        StringBuilder sbFormat = new StringBuilder(format);
        // Maps each token to its display text. Tokens are only added for stats that apply, usually
        // those above zero. A token in format whose stat was skipped stays in the output as
        // literal text. Each key is built from a distinct constant and index, so no token is added
        // twice.
        Dictionary<string, string> propertys = new Dictionary<string, string>();

        if (action.damage > 0)
        {
            propertys.Add(fmtDamage, FormatActionProperty(action.damage, (upAction != null ? upAction.damage : 0)));
        }

        if (action.healPoints > 0)
        {
            propertys.Add(fmtHealPoints, FormatActionProperty(action.healPoints, (upAction != null ? upAction.healPoints : 0)));
        }

        if (action.precision > 0)
        {
            propertys.Add(fmtPrecision, FormatActionProperty(action.precision, (upAction != null ? upAction.precision : 0), true));
        }

        if (action.manaBurn > 0)
        {
            propertys.Add(fmtManaBurn, FormatActionProperty(action.manaBurn, (upAction != null ? upAction.manaBurn : 0)));
        }

        if (action.chance > 0)
        {
            propertys.Add(fmtChance, FormatActionProperty(action.chance, (upAction != null ? upAction.chance : 0), true));
            // The over-chance token shows how far chance is from 100. Chance 120 upgraded to 150
            // shows "20% +30". Chance 80 shows "20%" with no bonus, because the negative upgrade
            // value never exceeds the positive magnitude.
            propertys.Add(fmtOverChance, FormatActionProperty(action.chance - 100, (upAction != null ? upAction.chance - 100 : 0), true));
        }

        if (action.effects != null)
        {
            for (int i = 0; i < action.effects.Count; i++)
            {
                EffectInfo effInfo = BattleHelper.GetEffectInfo(action.effects[i]);
                // Effect info is looked up by the same index in upAction, which relies on both
                // actions listing effects in matching order.
                EffectInfo upEffInfo = (upAction == null ? null : BattleHelper.GetEffectInfo(upAction.effects[i]));

                if (effInfo.critChance > 0)
                {
                    propertys.Add(string.Format(fmtEffectCritChance, i), FormatActionProperty(effInfo.critChance, (upEffInfo != null ? upEffInfo.critChance : 0), true));
                }
                if (effInfo.critMultiplier > 0)
                {
                    propertys.Add(string.Format(fmtEffectCritMultiplier, i), FormatActionProperty(effInfo.critMultiplier, (upEffInfo != null ? upEffInfo.critMultiplier : 0), true));
                }
                if (effInfo.damage > 0)
                {
                    // The clear variant is the same damage without the percent sign. It is
                    // inserted before "@effect{0}.damage", which is a prefix of it. If the shorter
                    // token were replaced first, a "damageClear" placeholder would become the
                    // damage text followed by "Clear".
                    propertys.Add(string.Format(fmtEffectDamageClear, i), FormatActionProperty(effInfo.damage, (upEffInfo != null ? upEffInfo.damage : 0)));
                    propertys.Add(string.Format(fmtEffectDamage, i), FormatActionProperty(effInfo.damage, (upEffInfo != null ? upEffInfo.damage : 0), true));
                }
                if (effInfo.lifeTime > 0)
                {
                    propertys.Add(string.Format(fmtEffectLifetime, i), FormatActionProperty(effInfo.lifeTime, (upEffInfo != null ? upEffInfo.lifeTime : 0)));
                }
            }
        }

        // Creature stats apply only to actions that summon a creature. The upgrade side reads
        // upAction.creatureInfo directly, with no null check.
        if (action.creatureInfo != null)
        {
            if (action.creatureInfo.hpRegeneration > 0)
            {
                propertys.Add(fmtUnitHpRegen, FormatActionProperty(action.creatureInfo.hpRegeneration, (upAction != null ? upAction.creatureInfo.hpRegeneration : 0)));
            }

            // NO_ITEM marks a creature with no death action. Only the death action's damage is
            // shown, under the capital-D special token.
            if (action.creatureInfo.deathActionUID != PlayerProfile.NO_ITEM)
            {
                BattleActionInfo deathActionInfo = BattleHelper.GetSpecialActionInfo(action.creatureInfo.deathActionUID);
                BattleActionInfo upDeathActionInfo = (upAction != null ? BattleHelper.GetSpecialActionInfo(upAction.creatureInfo.deathActionUID) : null);
                if (deathActionInfo.damage > 0)
                {
                    propertys.Add(fmtUnitActionDamage, FormatActionProperty(deathActionInfo.damage, (upDeathActionInfo != null ? upDeathActionInfo.damage : 0)));
                }
            }

            if (action.creatureInfo.specialActionUID != PlayerProfile.NO_ITEM)
            {
                BattleActionInfo specialActionInfo = BattleHelper.GetSpecialActionInfo(action.creatureInfo.specialActionUID);
                BattleActionInfo upSpecialActionInfo = (upAction != null ? BattleHelper.GetSpecialActionInfo(upAction.creatureInfo.specialActionUID) : null);
                // Unlike the other stats, this token is added even when the special action's
                // damage is zero, so the card can show "0".
                propertys.Add(fmtUnitSpecialActionDamage, FormatActionProperty(specialActionInfo.damage, (upSpecialActionInfo != null ? upSpecialActionInfo.damage : 0)));
            }

            // Repeats the special-action lookup to fill that action's effect tokens and its own
            // heal and mana-burn values.
            if (action.creatureInfo.specialActionUID != PlayerProfile.NO_ITEM)
            {
                BattleActionInfo specialActionInfo = BattleHelper.GetSpecialActionInfo(action.creatureInfo.specialActionUID);
                BattleActionInfo upSpecialActionInfo = (upAction != null ? BattleHelper.GetSpecialActionInfo(upAction.creatureInfo.specialActionUID) : null);

                if (specialActionInfo.effects != null)
                {
                    for (int i = 0; i < specialActionInfo.effects.Count; i++)
                    {
                        EffectInfo effInfo = BattleHelper.GetEffectInfo(specialActionInfo.effects[i]);
                        EffectInfo upEffInfo = (upSpecialActionInfo != null ? BattleHelper.GetEffectInfo(upSpecialActionInfo.effects[i]) : null);

                        if (effInfo.lifeTime > 0)
                        {
                            propertys.Add(string.Format(fmtUnitEffLifetime, i), FormatActionProperty(effInfo.lifeTime, (upEffInfo != null ? upEffInfo.lifeTime : 0)));
                        }
                        if (effInfo.damage > 0)
                        {
                            propertys.Add(string.Format(fmtUnitEffDamage, i), FormatActionProperty(effInfo.damage, (upEffInfo != null ? upEffInfo.damage : 0)));
                        }
                        if (effInfo.healPoints > 0)
                        {
                            propertys.Add(string.Format(fmtUnitEffHealPoints, i), FormatActionProperty(effInfo.healPoints, (upEffInfo != null ? upEffInfo.healPoints : 0)));
                        }
                        if (effInfo.critChance > 0)
                        {
                            propertys.Add(string.Format(fmtUnitEffCritChance, i), FormatActionProperty(effInfo.critChance, (upEffInfo != null ? upEffInfo.critChance : 0), true));
                        }
                        if (effInfo.critMultiplier > 0)
                        {
                            propertys.Add(string.Format(fmtUnitEffCritValue, i), FormatActionProperty(effInfo.critMultiplier, (upEffInfo != null ? upEffInfo.critMultiplier : 0), true));
                        }
                        if (effInfo.avoidChance > 0)
                        {
                            propertys.Add(string.Format(fmtUnitEffAvoidChance, i), FormatActionProperty(effInfo.avoidChance, (upEffInfo != null ? upEffInfo.avoidChance : 0), true));
                        }
                        // Mana points may be negative here, so both the value and the upgrade are
                        // compared as absolute values before formatting.
                        if (effInfo.manaPoints != 0)
                        {
                            propertys.Add(string.Format(fmtUnitEffManaPoints, i), FormatActionProperty(Math.Abs(effInfo.manaPoints), (upEffInfo != null ? Math.Abs(upEffInfo.manaPoints) : 0)));
                        }
                        if (effInfo.stunChance > 0)
                        {
                            propertys.Add(string.Format(fmtUnitEffStunChance, i), FormatActionProperty(effInfo.stunChance, (upEffInfo != null ? upEffInfo.stunChance : 0), true));
                        }
                    }
                }

                if (specialActionInfo.healPoints > 0)
                {
                    propertys.Add(fmtUnitActionHealPoints, FormatActionProperty(specialActionInfo.healPoints, (upSpecialActionInfo != null ? upSpecialActionInfo.healPoints : 0)));
                }

                if (specialActionInfo.manaBurn > 0)
                {
                    propertys.Add(fmtUnitActionManaBurn, FormatActionProperty(specialActionInfo.manaBurn, (upSpecialActionInfo != null ? upSpecialActionInfo.manaBurn : 0)));
                }
            }

            // Each equipment effect is resolved to its data object. Its specialType then selects
            // which concrete data class it is cast to and which tokens it fills.
            if (action.creatureInfo.equipmentEffects != null)
            {
                for (int i = 0; i < action.creatureInfo.equipmentEffects.Count; i++)
                {
                    ItemEffectData effInfo = BattleHelper.GetItemEffectData(action.creatureInfo.equipmentEffects[i], false);
                    // When there is no upAction, upEffInfo is null, and casting null to any of the
                    // subclasses below yields null. That lets each branch treat the upgrade as
                    // absent.
                    ItemEffectData upEffInfo = (upAction!=null ? BattleHelper.GetItemEffectData(upAction.creatureInfo.equipmentEffects[i], false) : null);
                    switch (effInfo.specialType)
                    {
                        case ItemSpecialType.Damage:
                            ItemEffectDamageData dmgInfo = (ItemEffectDamageData)effInfo;
                            ItemEffectDamageData upDmgInfo = (ItemEffectDamageData)upEffInfo;
                            if (dmgInfo.effectDamage > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialDmgDamage, i), FormatActionProperty(dmgInfo.effectDamage, (upDmgInfo != null ?  upDmgInfo.effectDamage : 0)));
                            }
                            if (dmgInfo.lifeSteal > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialDmgLifeSteal, i), FormatActionProperty(dmgInfo.lifeSteal, (upDmgInfo != null ? upDmgInfo.lifeSteal : 0)));
                            }
                            if (dmgInfo.manaBurn > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialDmgManaBurn, i), FormatActionProperty(dmgInfo.manaBurn, (upDmgInfo != null ? upDmgInfo.manaBurn : 0)));
                            }
                            if (dmgInfo.effectsChance > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialDmgEffChance, i), FormatActionProperty(dmgInfo.effectsChance, (upDmgInfo != null ? upDmgInfo.effectsChance : 0), true));
                            }
                            if (dmgInfo.precision > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialDmgPrecision, i), FormatActionProperty(dmgInfo.precision, (upDmgInfo != null ? upDmgInfo.precision : 0), true));
                            }



                            // Sub-effects of a damage item get two-index tokens, so the same
                            // sub-effect position under different items stays distinct.
                            if (dmgInfo.effects != null)
                            {
                                for (int j = 0; j < dmgInfo.effects.Count; j++)
                                {
                                    EffectInfo effInfoIt = BattleHelper.GetEffectInfo(dmgInfo.effects[j]);
                                    EffectInfo upEffInfoIt = (upDmgInfo != null ? BattleHelper.GetEffectInfo(upDmgInfo.effects[j]) : null);
                                    if (effInfoIt.lifeTime > 0)
                                    {
                                        propertys.Add(string.Format(fmtUnitItemEffLifetime, i, j), FormatActionProperty(effInfoIt.lifeTime, (upEffInfoIt != null ? upEffInfoIt.lifeTime : 0)));
                                    }
                                    if (effInfoIt.damage > 0)
                                    {
                                        propertys.Add(string.Format(fmtUnitItemEffDamage, i, j), FormatActionProperty(effInfoIt.damage, (upEffInfoIt != null ? upEffInfoIt.damage : 0)));
                                    }
                                    if (effInfoIt.healPoints > 0)
                                    {
                                        propertys.Add(string.Format(fmtUnitItemEffHealPoints, i, j), FormatActionProperty(effInfoIt.healPoints, (upEffInfoIt != null ? upEffInfoIt.healPoints : 0)));
                                    }
                                    if (effInfoIt.critChance > 0)
                                    {
                                        propertys.Add(string.Format(fmtUnitItemEffCritChance, i, j), FormatActionProperty(effInfoIt.critChance, (upEffInfoIt != null ? upEffInfoIt.critChance : 0), true));
                                    }
                                    if (effInfoIt.critMultiplier > 0)
                                    {
                                        propertys.Add(string.Format(fmtUnitItemEffCritValue, i, j), FormatActionProperty(effInfoIt.critMultiplier, (upEffInfoIt != null ? upEffInfoIt.critMultiplier : 0), true));
                                    }
                                    if (effInfoIt.avoidChance > 0)
                                    {
                                        propertys.Add(string.Format(fmtUnitItemEffAvoidChance, i, j), FormatActionProperty(effInfoIt.avoidChance, (upEffInfoIt != null ? upEffInfoIt.avoidChance : 0), true));
                                    }
                                    // Unlike the special-action branch, item sub-effects only show
                                    // positive mana points.
                                    if (effInfoIt.manaPoints > 0)
                                    {
                                        propertys.Add(string.Format(fmtUnitItemEffManaPoints, i, j), FormatActionProperty(effInfoIt.manaPoints, (upEffInfoIt != null ? upEffInfoIt.manaPoints : 0)));
                                    }
                                    if (effInfoIt.stunChance > 0)
                                    {
                                        propertys.Add(string.Format(fmtUnitItemEffStunChance, i, j), FormatActionProperty(effInfoIt.stunChance, (upEffInfoIt != null ? upEffInfoIt.stunChance : 0), true));
                                    }
                                }
                            }
                            break;
                        case ItemSpecialType.MagicEchoe:
                            ItemEffectMagicEchoeData meInfo = (ItemEffectMagicEchoeData)effInfo;
                            ItemEffectMagicEchoeData upMeInfo = (ItemEffectMagicEchoeData)upEffInfo;
                            if (meInfo.echoeChance > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialMEchoeChance, i), FormatActionProperty(meInfo.echoeChance, (upMeInfo != null ? upMeInfo.echoeChance : 0), true));
                            }
                            break;
                        case ItemSpecialType.BloodRage:
                            ItemEffectBloodRageData brInfo = (ItemEffectBloodRageData)effInfo;
                            ItemEffectBloodRageData upBrInfo = (ItemEffectBloodRageData)upEffInfo;
                            if (brInfo.rageDamage > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialRageDamage, i), FormatActionProperty(brInfo.rageDamage, (upBrInfo != null ? upBrInfo.rageDamage : 0), true));
                            }
                            if (brInfo.rageCritChance > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialRageCritChance, i), FormatActionProperty(brInfo.rageCritChance, (upBrInfo != null ? upBrInfo.rageCritChance : 0), true));
                            }
                            if (brInfo.rageAvoidChance > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialRageAvoidChance, i), FormatActionProperty(brInfo.rageAvoidChance, (upBrInfo != null ? upBrInfo.rageAvoidChance : 0), true));
                            }
                            break;
                        case ItemSpecialType.MagicImmunity:
                            ItemEffectMagicImmunityData miInfo = (ItemEffectMagicImmunityData)effInfo;
                            ItemEffectMagicImmunityData upMiInfo = (ItemEffectMagicImmunityData)upEffInfo;
                            if (miInfo.immunitychance > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialMImmunityChance, i), FormatActionProperty(miInfo.immunitychance, (upMiInfo != null ? upMiInfo.immunitychance : 0), true));
                            }
                            // The immunity school is always added, as the enum member name,
                            // whatever the chance value.
                            propertys.Add(string.Format(fmtUnitItemSpecialMImmunitySchool, i), miInfo.cardSchool.ToString());
                            break;
                        case ItemSpecialType.Shield:
                            ItemEffectShieldData shInfo = (ItemEffectShieldData)effInfo;
                            ItemEffectShieldData upShInfo = (ItemEffectShieldData)upEffInfo;
                            if (shInfo.shieldChance > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialShieldChance, i), FormatActionProperty(shInfo.shieldChance, (upShInfo != null ? upShInfo.shieldChance : 0), true));
                            }
                            break;
                        case ItemSpecialType.Revenge:
                            ItemEffectRevengeData revInfo = (ItemEffectRevengeData)effInfo;
                            ItemEffectRevengeData upRevInfo = (ItemEffectRevengeData)upEffInfo;
                            if (revInfo.revengeDamage > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialRevengeDamage, i), FormatActionProperty(revInfo.revengeDamage, (upRevInfo != null ? upRevInfo.revengeDamage : 0)));
                            }
                            break;
                        case ItemSpecialType.ChangeManacost:
                            ItemEffectChangeManacostData cmInfo = (ItemEffectChangeManacostData)effInfo;
                            ItemEffectChangeManacostData upCmInfo = (ItemEffectChangeManacostData)upEffInfo;
                            if (cmInfo.factor > 0)
                            {
                                propertys.Add(string.Format(fmtUnitItemSpecialCMFactor, i), FormatActionProperty(cmInfo.factor, (upCmInfo != null ? upCmInfo.factor : 0)));
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        // All replacements run only after every token is collected. Each token is replaced
        // everywhere it appears in format, and tokens not present in format are ignored.
        foreach (KeyValuePair<string, string> item in propertys)
        {
            sbFormat.Replace(item.Key, item.Value);
        }

        return sbFormat.ToString();
    }


    /// <summary>
    /// Converts a linear volume factor to decibels with 20·log10. For example, 1 gives 0 dB and 0.5
    /// gives about −6.02 dB. Zero or negative input returns −80 instead of negative infinity, but
    /// small positive values can still go below −80 (0.00001 gives −100).
    /// </summary>
    public static float ConverLinearToDecibels(float value) {
      float result = -80;
      if (value > 0)
      {
        result = 20 * Mathf.Log10(value);
      }
      return result;
    }

    /// <summary>
    /// Inverse of the conversion above: 0 dB gives 1 and −6.02 dB about 0.5. The −80 floor maps
    /// back to 0.0001, not to exactly 0.
    /// </summary>
    public static float ConverDecibelsToLinear(float value)
    {
        return Mathf.Pow(10, value / 20);
    }
}
