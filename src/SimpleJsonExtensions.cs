using System;
using System.Globalization;
using SimpleJson;

/// <summary>
/// The JSON readers the data files call as extensions; in the global namespace, as those files have no
/// `using SimpleJson;`.
/// </summary>
public static class SimpleJsonExtensions
{
    /// <summary>
    /// The value under key converted to T (long/double to int, float, bool...), or default(T)
    /// when the key is missing or its value is null.
    /// </summary>
    public static T Get<T>(this JsonObject json, string key)
    {
        object value;
        if (json == null || !json.TryGetValue(key, out value) || value == null)
            return default(T);
        if (value is T)
            return (T)value;
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public static string ParseString(this object value)
    {
        return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static int ParseInt(this object value)
    {
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }
}

namespace SimpleJson
{
    /// <summary>The same reader where a caller names it in the SimpleJson namespace.</summary>
    public static class SimpleJsonExtensions
    {
        public static T Get<T>(JsonObject json, string key) => global::SimpleJsonExtensions.Get<T>(json, key);
    }
}
