/*
 * Shows a value inside a localized UI text by replacing an alias substring in a template with the
 * formatted value, or with a "value / target" pair. The template is read once at initialization,
 * from the Localize component's term translation if there is one or else from the text's current
 * contents, and kept in m_translatedTerm so each update rebuilds from the unmodified template.
 * Update and UpdateWithTarget rewrite the text only when something differs from what was last set,
 * and then play the configured clip. FormatType has to be set before initialization for the first
 * text to use it.
 */
using I2.Loc;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{

    internal class DynamicText<ValueType> where ValueType : IComparable
    {
        private Text m_text;
        private ValueType m_lastSet;
        private ValueType m_lastSetTarget;
        private string m_alias;
        private string m_translatedTerm;
        private AudioClip m_audio;
        private float m_pitch;
        private DynamicTextFormat m_formatType;
        private string m_specialFormat;

        public DynamicText()
        {

        }

        private void SetText(string s)
        {
            if (m_text)
            {
                m_text.text = s;
            }
        }

        public DynamicTextFormat FormatType
        {
            set
            {
                m_formatType = value;
            }
        }

        public static string FormatValue(ValueType v, DynamicTextFormat formatType)
        {
            if (formatType == DynamicTextFormat.CommaSeparated)
            {
                return String.Format(CultureInfo.InvariantCulture, "{0:#,#}", v);
            }
            else
            {
                return v.ToString();
            }
        }


        /// <summary>
        /// Needs a non-null txtComponent, since its gameObject is read before any check. The
        /// template is captured before the alias is replaced, so later updates can find the alias
        /// again.
        /// </summary>
        public void InitializeWithGameObject(Text txtComponent, string alias, ValueType initialValue, AudioClip audio, float pitch)
        {
            m_text = txtComponent;
            Localize loc = m_text.gameObject.GetComponent<Localize>();

            if (loc != null)
            {
                m_translatedTerm = LocalizationManager.GetTermTranslation(loc.Term);
            }
            else
            {
                m_translatedTerm = m_text.text;
            }

            m_alias = alias;
            m_lastSet = initialValue;

            string str = m_translatedTerm;
            // With template "Score: {s}", alias "{s}" and 1500 in CommaSeparated format, the text
            // becomes "Score: 1,500".
            str = str.Replace(m_alias, FormatValue(m_lastSet, m_formatType));
            SetText(str);

            m_audio = audio;
            m_pitch = pitch;
        }

        public void InitializeWithGameObjectAndTarget(Text txtComponent, string alias, ValueType initialValue, AudioClip audio, float pitch, ValueType target)
        {
            // The base initialization already writes the value-only text, which is overwritten
            // just below with the value / target form.
            InitializeWithGameObject(txtComponent, alias, initialValue, audio, pitch);

            m_lastSetTarget = target;

            string str = m_translatedTerm;
            // Value 3 and target 10 put "3 / 10" where the alias was.
            string val = FormatValue(m_lastSet, m_formatType) + " / " + FormatValue(target, m_formatType);
            str = str.Replace(m_alias, val);
            SetText(str);
        }

        /// <summary>
        /// Returns true only when the text was rewritten. An equal value, or a text that was never
        /// initialized, returns false and plays no sound.
        /// </summary>
        public bool Update(ValueType newValue)
        {
            if (m_text != null)
            {
                if (!newValue.Equals(m_lastSet))
                {
                    if (m_audio != null)
                    {
                        AudioSource source = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_audio, false);
                        // CompareTo > 0 means the previous value was greater, so the pitch factor
                        // is applied only when the value goes down. The source is checked because
                        // the audio manager may return none.
                        if (source && m_lastSet.CompareTo(newValue) > 0)
                        {
                            source.pitch *= m_pitch;
                        }
                    }

                    m_lastSet = newValue;
                    string str = m_translatedTerm;
                    str = str.Replace(m_alias, FormatValue(m_lastSet, m_formatType));
                    SetText(str);
                    return true;
                }
            }

            return false;
        }

        public void UpdateWithTarget(ValueType newValue, ValueType targetValue)
        {
            if (m_text != null)
            {
                // A change in either the value or the target rewrites the text and plays the
                // sound, but the pitch still depends only on the value.
                if (!newValue.Equals(m_lastSet) || !targetValue.Equals(m_lastSetTarget))
                {
                    if (m_audio != null)
                    {
                        AudioSource source = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_audio, false);
                        if (source && m_lastSet.CompareTo(newValue) > 0)
                        {
                            source.pitch *= m_pitch;
                        }
                    }

                    m_lastSet = newValue;
                    m_lastSetTarget = targetValue;

                    string str = m_translatedTerm;
                    string val = FormatValue(m_lastSet, m_formatType) + " / " + FormatValue(targetValue, m_formatType);
                    str = str.Replace(m_alias, val);
                    SetText(str);
                }
            }
        }
    }
}
