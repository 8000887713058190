// Stand-in for the engine's audio mixer assets (UnityEngine.Audio.AudioMixer, AudioMixerGroup): the
// mixer keeps the exposed parameter values code sets; nothing is mixed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized] private readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

        internal AudioMixer()
        {
        }

        public bool SetFloat(string name, float value)
        {
            m_values[name] = value;
            return true;
        }

        internal bool GetFloat(string name, out float value)
        {
            return m_values.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup()
        {
        }
    }
}
