// Stand-in for the localisation library (I2.Loc.ScriptLocalization): the lookup of a term's text, here the English texts of
// src/Resources/terms.json as Resources.Load gives them.
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// The English texts of the game's terms, read from Resources/terms.json ({term: text}).
    /// </summary>
    public static class ScriptLocalization
    {
        static Dictionary<string, object> terms;

        /// <summary>
        /// The term's text; a term with no text comes back as the term itself.
        /// </summary>
        public static string Get(string term)
        {
            if (terms == null)
                terms = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(Resources.Load<TextAsset>("terms").text);
            object text;
            return term != null && terms.TryGetValue(term, out text) ? (string)text : term;
        }

        public static class Buttons
        {
            public static string LinkDeviceTyped { get { return Get("Buttons/LinkDeviceTyped"); } }
            public static string ToCamp { get { return Get("Buttons/ToCamp"); } }
            public static string Update { get { return Get("Buttons/Update"); } }
        }
    }
}
