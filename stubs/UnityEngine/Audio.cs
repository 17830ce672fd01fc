// Engine stand-in for Unity's UnityEngine.Audio: an audio mixer whose exposed parameters are plain stored values (in dB).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>Every exposed parameter exists; an unset one reads 0 dB.</summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { values.TryGetValue(name, out value); return true; }
    }
}
