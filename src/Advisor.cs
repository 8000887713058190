/*
 * Shows localized advisor messages in a panel, typing each text out character by character and
 * then waiting for a timeout, a tap or an external close. Every public Show method looks up a term
 * and funnels into ShowText or ShowTextWithImage, which start ShowTextCoroutine. Progress is
 * tracked in m_advisorState, which OnAdvisorTap, ChangeText and DismissPanel read to decide what
 * to do. A dismissal either runs the caller's callback and leaves the panel up, or plays the panel
 * animation backwards and hides it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Balancity
{
    /// <summary>
    /// Texts are accepted one at a time: a non-critical request is refused while busy, and a
    /// critical one is queued until the state returns to idle.
    /// </summary>
    public class Advisor : MonoSingleton<Advisor>
    {
        public GameObject   m_advisorPanel;
        public Text         m_advisorTextNoImage;
        public Text         m_advisorTextImage;
        public Image        m_advisorImage;
        /// <summary>
        /// Not read anywhere in the code shown here.
        /// </summary>
        public float        m_animationTime;
        public Animation    m_advisorAnimation;
        public AudioClip    m_textBipSound;
        /// <summary>
        /// Characters typed per second; at 30 the delay between characters is 1/30 ≈ 0.033 s.
        /// </summary>
        public float        m_textSpeed = 30.0f;
        /// <summary>
        /// Seconds the panel stays up in WaitForDefaultTime mode before it dismisses itself.
        /// </summary>
        public float        m_defaultWaitTime = 4.0f;
        
        /// <summary>
        /// Terms are built by appending a name to one of these prefixes, e.g.
        /// ChopperMissingTermPrefix plus the enum name of a chopper target type.
        /// </summary>
        public const string AdvisorTermPrefix = "Advisor/";
        public const string LevelEndTermPrefix = "Advisor/LevelEnd/";
        public const string FTUETermPrefix = "Advisor/FTUE/";
        public const string ChopperEventTermPrefix = "Advisor/ChopperEvent/";
        public const string ChopperMissingTermPrefix = "Advisor/ChopperMissing/";
        public const string DisastersTermPrefix = "Advisor/Disasters/";

        public const string EarthquakeWarningTerm = "Advisor/Disasters/EarthquakeWarning";
        public const string EarthquakeStartedTerm = "Advisor/Disasters/EarthquakeStarted";

        /// <summary>
        /// IdleVisible means the panel is still shown after a callback dismissal, so the next text
        /// skips the show animation.
        /// </summary>
        private AdvisorState    m_advisorState = AdvisorState.IdleHidden;
        private bool            m_fastTextSpeed;

        /// <summary>
        /// Assigned only once a text has been fully typed, so a dismissal during typing cannot fire
        /// the previous text's callback.
        /// </summary>
        private AdvisorDismissedCallback m_dismissedCallback;
        /// <summary>
        /// Counts the texts shown, so a timed wait dismisses only its own text.
        /// </summary>
        private int m_textCount;
        

        public enum WaitMode
        {
            WaitForDefaultTime,
            WaitForCustomTime,
            WaitForTap,
            Manual
        }

        private enum AdvisorState
        {
            IdleHidden,
            IdleVisible,
            ShowingPanel,
            ShowingText,
            WaitingForTime,
            WaitingForTap,
            HidingPanel,
            WaitingForClose
        }


        public delegate void AdvisorDismissedCallback();

        public void ShowLevelEndText()
        {
            // The term key is the LevelEnd prefix plus the current scenario name.
            string term = LevelEndTermPrefix + MonoSingleton<LevelConfig>.Instance.ScenarioName;

            Debug.Log(term);

            string textToShow = I2.Loc.LocalizationManager.GetTermTranslation(term);
            ShowText(textToShow);
        }

        public void ShowChopperMissingText(ChopperTarget.Type type)
        {
            string txt = I2.Loc.LocalizationManager.GetTermTranslation(ChopperMissingTermPrefix + type.ToString());
            ShowText(txt);
        }

        public void ShowChopperEventText(ChopperTarget.Type type)
        {
            ProgressionManager progMgr = MonoSingleton<ProgressionManager>.Instance;
            // Each chopper event type is announced at most once, as recorded by
            // ProgressionManager.
            if (progMgr.HasShownFTUEBlockText(type.ToString()))
                return;

            string txt = I2.Loc.LocalizationManager.GetTermTranslation(ChopperEventTermPrefix + type.ToString());
            bool added = ShowText(txt, false, WaitMode.WaitForDefaultTime);
            // The text is recorded as shown only if it was accepted, so a refused text can be
            // tried again at a later event.
            if (added)
                progMgr.AddShownFTUEBlockText(type.ToString());
        }

        public void ShowEarthquakeText(bool started)
        {
            // Both earthquake messages are critical, so they queue behind whatever text is
            // currently up rather than being dropped.
            if (!started)
                ShowText(I2.Loc.LocalizationManager.GetTermTranslation(EarthquakeWarningTerm), true, WaitMode.WaitForDefaultTime);
            else
                ShowText(I2.Loc.LocalizationManager.GetTermTranslation(EarthquakeStartedTerm), true, WaitMode.WaitForDefaultTime);
        }

        public void ShowLevelScriptText(string ftueTermName, Sprite imageToShow, Advisor.WaitMode waitMode, float customWaitTime, AdvisorDismissedCallback callback)
        {
            string txt = AdvisorTermPrefix + ftueTermName;
            string localizedText = I2.Loc.LocalizationManager.GetTermTranslation(txt);
            ShowTextWithImage(localizedText, imageToShow, true, waitMode, customWaitTime, callback);
        }

        public bool ShowTutorialBlockText(BlockType blockType)
        {
            string term = FTUETermPrefix + blockType.ToString();
            string txt = I2.Loc.LocalizationManager.GetTermTranslation(term);

            // An empty translation counts as success, so the caller proceeds as though the text
            // had been shown.
            if (txt == string.Empty)
                return true;        // Nothing to say, but the intro can continue

            return ShowText(txt);
        }

        public void HideAdvisor()
        {
            StartCoroutine(HidePanel());
        }

        public void OnAdvisorTap()
        {
            // Taps during the show animation or typing only speed up the text; in WaitingForClose
            // (Manual mode) taps are ignored, so closing must come from DismissPanel or
            // HideAdvisor.
            switch(m_advisorState)
            {
                case AdvisorState.ShowingPanel:
                case AdvisorState.ShowingText:
                {
                    Debug.Log("Fast advisor text!");
                    m_fastTextSpeed = true;
                }
                break;
                
                case AdvisorState.WaitingForTime:
                case AdvisorState.WaitingForTap:
                {
                    DismissPanel();
                }
                break;
            }
        }

        public void DismissPanel()
        {
            // Without a callback the panel animates away; with one, the callback decides what
            // happens next and the panel stays visible.
            if (m_dismissedCallback == null)
                StartCoroutine(HidePanel());
            else
            {
                // When called from a waiting state, the state is still non-idle while the callback
                // runs, so a non-critical ShowText inside it is refused and a critical one waits
                // until the IdleVisible assignment below.
                m_dismissedCallback();
                m_dismissedCallback = null;
                m_advisorState = AdvisorState.IdleVisible;
            }
        }

        public bool ShowText(string text, bool isCritical=false, WaitMode waitMode=WaitMode.WaitForDefaultTime, float customWaitTime=0.0f, AdvisorDismissedCallback callback = null)
        {
            // A true result means the coroutine started, not that the text is already visible; a
            // critical text may wait until the current one finishes.
            if (!isCritical && !IsIdle())
                return false;

            StartCoroutine(ShowTextCoroutine(text, null, waitMode, customWaitTime, callback));
            return true;
        }

        private bool ShowTextWithImage(string text, Sprite imageToShow, bool isCritical=false, WaitMode waitMode=WaitMode.WaitForDefaultTime, float customWaitTime=0.0f, AdvisorDismissedCallback callback = null)
        {
            if (!isCritical && !IsIdle())
                return false;

            StartCoroutine(ShowTextCoroutine(text, imageToShow, waitMode, customWaitTime, callback));
            return true;
        }

        public bool IsIdle()
        {
            return m_advisorState == AdvisorState.IdleHidden || m_advisorState == AdvisorState.IdleVisible;
        }

        string m_stringToChange;
        /// <summary>
        /// Replaces the text being shown, depending on the stage it has reached.
        /// </summary>
        public void ChangeText(string text)
        {
            switch(m_advisorState)
            {
                case AdvisorState.IdleHidden:
                case AdvisorState.IdleVisible:
                case AdvisorState.ShowingPanel:
                case AdvisorState.ShowingText:
                    // Before or during typing, the new string is left for ShowTextCoroutine, which
                    // swaps it in after the next character; a value stored while idle is applied
                    // to the next text shown.
                    m_stringToChange = text;
                    break;
                case AdvisorState.WaitingForTime:
                case AdvisorState.WaitingForTap:
                case AdvisorState.WaitingForClose:
                    // Once typing is done, the text is written straight into the no-image Text
                    // component.
                    m_advisorTextNoImage.text = text;
                    break;

                case AdvisorState.HidingPanel:
                    break;
            }
        }

        private IEnumerator ShowTextCoroutine(string textToShow, Sprite imageToShow, WaitMode waitMode, float customWaitTime, AdvisorDismissedCallback dismissedCallback)
        {
            // Queued critical texts wait here until the current text is dismissed and any hide
            // animation has finished.
            while(!IsIdle())
                yield return null;

            Debug.Log("Start advisor text:" + textToShow);
            // textNumber identifies this text, so its timed wait can tell whether a newer text has
            // taken over.
            int textNumber = ++m_textCount;

            string animName = m_advisorAnimation.clip.name;
            AnimationState animState = m_advisorAnimation[animName];

            bool textWithImage = imageToShow != null;
            m_advisorTextNoImage.enabled = !textWithImage;
            m_advisorTextImage.enabled = textWithImage;
            m_advisorImage.enabled = textWithImage;

            Text textToFill = textWithImage ? m_advisorTextImage : m_advisorTextNoImage;
            if (textWithImage)
                m_advisorImage.sprite = imageToShow;

            // m_fastTextSpeed is reset so that a tap on a previous text does not carry over to
            // this one.
            textToFill.text = null;
            m_fastTextSpeed = false;

            // Show the panel if needed (enable and animate it to show it)
            if (!m_advisorPanel.activeSelf)
            {
                m_advisorState = AdvisorState.ShowingPanel;

                m_advisorPanel.SetActive(true);
                // The show animation plays the panel clip forward from its start; HidePanel plays
                // the same clip in reverse.
                animState.wrapMode = WrapMode.Once;
                animState.speed = 1.0f;
                animState.normalizedTime = 0.0f;

                m_advisorAnimation.Play(animName);

                while(m_advisorAnimation.isPlaying)
                    yield return null;
            }
            
            // Text fill
            float speedDelta = 1.0f / m_textSpeed;
            float nextCharTime = 0.0f;
            AudioSource audioSource = null;

            m_advisorState = AdvisorState.ShowingText;
            foreach (char c in textToShow)
            {
                // In fast mode the per-character wait is skipped, so the remaining text appears
                // within the frame.
                if (!m_fastTextSpeed)
                while(Time.time < nextCharTime)
                    yield return null;

                nextCharTime = Time.time + speedDelta;

                textToFill.text += c;

                if (!m_fastTextSpeed)
                if (char.IsLetterOrDigit(c))
                {
                    // Only letters and digits beep, and at a random pitch between 0.8 and 1.2;
                    // spaces and punctuation stay silent, as does fast mode.
                    audioSource = AudioManager.Instance.PlayClip2d(m_textBipSound, false);
                    audioSource.pitch = Random.Range(0.8f, 1.2f);
                }

                // A pending ChangeText string ends typing and is shown whole by the assignment
                // after the loop.
                if (m_stringToChange != null)
                {
                    textToShow = m_stringToChange;
                    m_stringToChange = null;
                    break;
                }
            }
                
            // The full string is set here because fast mode or a ChangeText break can leave the
            // typed text incomplete.
            textToFill.text = textToShow;
            m_dismissedCallback = dismissedCallback;

            // Panel is completely filled, now wait until user dismisses it
            if (waitMode == WaitMode.WaitForTap)
            {
                m_advisorState = AdvisorState.WaitingForTap;
            }
            else if (waitMode == WaitMode.Manual)
            {
                m_advisorState = AdvisorState.WaitingForClose;
            }
            else
            {
                m_advisorState = AdvisorState.WaitingForTime;
                // After the wait, dismiss only if nothing else (a tap) already moved the state
                // away from WaitingForTime and no later text has taken the panel.
                yield return new WaitForSeconds(waitMode == WaitMode.WaitForDefaultTime ? m_defaultWaitTime : customWaitTime);

                // A tap that dismissed earlier changed the state, and a newer text bumped
                // m_textCount; either case stops this stale timer from dismissing.
                if (m_advisorState == AdvisorState.WaitingForTime && textNumber == m_textCount)
                    DismissPanel();
            }
        }

        private IEnumerator HidePanel()
        {
            // State stays HidingPanel until the reverse animation ends, so queued texts wait and
            // then replay the show animation because the panel is inactive.
            m_advisorState = AdvisorState.HidingPanel;
            m_advisorTextNoImage.text = null;
            m_advisorTextImage.text = null;

            string animName = m_advisorAnimation.clip.name;
            AnimationState animState = m_advisorAnimation[animName];

            animState.wrapMode = WrapMode.Once;
            // The clip starts at its end with negative speed, so the show animation runs
            // backwards.
            animState.normalizedTime = 1.0f;
            animState.speed = -1.0f;
            m_advisorAnimation.Play(animName);
            
            while(m_advisorAnimation.isPlaying)
                yield return null;

            m_advisorPanel.SetActive(false);
            m_advisorState = AdvisorState.IdleHidden;
        }
    }
}
