// Replacement for CodeStage Anti-Cheat Toolkit's ObscuredPrefs: the values are kept in UnityEngine.PlayerPrefs as invariant text.
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        /// <summary>
        /// Stored as plain text, unlike the toolkit, which encrypts saved values.
        /// </summary>
        public static void SetBool(string key, bool value) { PlayerPrefs.SetString(key, value ? "1" : "0"); }
        public static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key, "") == "1" : defaultValue;

        public static void SetDouble(string key, double value) { PlayerPrefs.SetString(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static double GetDouble(string key, double defaultValue = 0d) =>
            double.TryParse(PlayerPrefs.GetString(key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
    }
}
