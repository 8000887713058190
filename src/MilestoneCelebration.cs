/*
 * Shows the milestone celebration panel. OnEnterPanel blocks goal updates and reads the current
 * milestone from MainLoop. On first entry it builds one image per milestone; on every entry it
 * sets their sprites and shows the previous milestone's height and population limits. Public
 * methods then roll those numbers to the new milestone's values, swap the in-progress image to its
 * unlocked sprite, and fade the menu manager's canvas group out or back in. They index arrays that
 * OnEnterPanel fills, so it must run first. OnExitPanel lifts the blocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Balancity;

namespace Balancity
{
public class MilestoneCelebration : BaseMenuPanel
{
    [SerializeField]
    Text m_textNewHeightLimit = null;

    [SerializeField]
    Text m_textNextTarget = null;

    [SerializeField]
    Image m_imageNewMilestone = null;

    [SerializeField]
    Image m_imageLockedMilestone = null;

    [SerializeField]
    float m_textRollTime = 1.0f;


    /// <summary>
    /// m_oldMilestone is the milestone before the current one. m_milestoneCount is one less than
    /// the number of configs, so the last config gets no image.
    /// </summary>
    MilestoneSetup.MilestoneConfig[] m_milestones = null;
    int m_newMilestone = 0;
    int m_oldMilestone = 0;
    int m_milestoneCount = 0;

    private Image[] m_milestoneImages = null;
    private string m_unlockedImageName = null;

    [Header("New stuff")]
    public Image m_currentMilestoneIcon = null;

    [Header("Animations")]
    public Animation m_animations = null;
    public Animator m_myAnimator;
    public AnimationClip m_openAnimation;
    public AnimationClip m_idleAnimation;
    public AnimationClip m_closeAnimation;
    void Awake()
    {
        // UpdateImages renames the images, so the original name is kept here and given back to
        // whichever image holds the in-progress index.
        m_unlockedImageName = m_imageNewMilestone.name;
    }
    public void HideHud()
    {
        var canvasGroup = BaseMenuManager.Instance.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            Debug.Log("HIDING HUD!");
            StartCoroutine(HideHudRoutine(canvasGroup));
        }
        else
        {
            Debug.Log("Coudnt hide HUD!");
        }
    }
    /// <summary>
    /// Alpha drops by 2 per unscaled second, about half a second from 1. The step runs at least
    /// once, and the final value is clamped to 0.
    /// </summary>
    public IEnumerator HideHudRoutine(CanvasGroup cg)
    {
        do
        {
            cg.alpha -= Time.unscaledDeltaTime * 2;
            yield return null;

        } while (cg.alpha > 0);
        cg.alpha = 0;
    }
    /// <summary>
    /// Plays the close clip and fades the menu manager's group back in at the same rate used to
    /// hide it.
    /// </summary>
    public void Finish()
    {
        Debug.Log("FINITO!");
        m_myAnimator.Play(m_closeAnimation.name);
        var canvasGroup = BaseMenuManager.Instance.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            StartCoroutine(FinishRoutine(canvasGroup));
        }

    }
    public IEnumerator FinishRoutine(CanvasGroup cg)
    {
        do
        {
            cg.alpha += Time.unscaledDeltaTime * 2;
            yield return null;

        } while (cg.alpha < 1.0f);
        cg.alpha = 1.0f;
    }

    /// <summary>
    /// Restores the menu manager's group at once, hides this panel's own group, then closes the
    /// panel.
    /// </summary>
    public void OnEndFinishCloseAnimation()
    {
    var canvasGroup = BaseMenuManager.Instance.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1.0f;
        }
        canvasGroup = GetComponent<CanvasGroup>();
        if(canvasGroup){
              canvasGroup.alpha = 0.0f;

        }
        ClosePanel();
    }
    public override void OnEnterPanel()
    {

        Debug.Log("STARTING MILESTONE CELEBRATION!");
        GoalsManager.Instance.BlockUpdates();

        // Resets this panel's alpha, which OnEndFinishCloseAnimation leaves at 0.
        var canvasGroup = GetComponent<CanvasGroup>();
        if(canvasGroup){
              canvasGroup.alpha = 1.0f;

        }

        m_newMilestone = MainLoop.Instance.CurrentMilestone;
        // Example: current milestone 3 makes the old milestone 2.
        m_oldMilestone = m_newMilestone - 1;

        // Images and the config array are set up together, only on the first entry; later entries
        // reuse them.
        if (m_milestoneImages == null)
        {
            m_milestones = LevelConfig.Instance.m_milestoneSetup.m_milestones;
            m_milestoneCount = (m_milestones.Length - 1);

            CreateImages();
        }

        UpdateImages();

        base.OnEnterPanel();

        Balancity.Services.OnlineServices.PostStats();

        // Starts from the old milestone's limits; the roll methods animate them to the new
        // milestone's values.
        m_textNewHeightLimit.text = DynamicText<int>.FormatValue(m_milestones[m_oldMilestone].m_maxHeight,
                                                                 DynamicTextFormat.CommaSeparated);
        m_textNextTarget.text = DynamicText<int>.FormatValue(m_milestones[m_oldMilestone].m_maxPopulation,
                                                             DynamicTextFormat.CommaSeparated);
    }
    

    public override void OnExitPanel()
    {
        base.OnExitPanel();

        MainLoop.Instance.UnblockHeightRuler();
        GoalsManager.Instance.UnblockUpdates();
    }
    

    /// <summary>
    /// The old index gets the new-milestone image, the first other index gets the locked image
    /// already in the scene, and later indices get clones under the same parent. Example: count 4
    /// and old 1 give template, new image, clone, clone. Sibling index i keeps the layout in
    /// milestone order.
    /// </summary>
    private void CreateImages()
    {
        m_milestoneImages = new Image[m_milestoneCount];
        var unlockHelpImage = false;

        for (var i = 0; i < m_milestoneCount; i++)
        {
            if (i == m_oldMilestone)
            {
                m_milestoneImages[i] = m_imageNewMilestone;
            }
            // Using the Unlock help Image for the first locked milestone
            else if (!unlockHelpImage)
            {
                m_milestoneImages[i] = m_imageLockedMilestone;
                unlockHelpImage = true;
            }
            else
            {
                // Instantiate a new Image for locked milestones
                var imageInstance = Instantiate(m_imageLockedMilestone.gameObject, m_imageLockedMilestone.transform.parent);

                if (imageInstance == null)
                {
                    Debug.LogError("Failed to instantiate milestone icon!");
                    return;
                }

                m_milestoneImages[i] = imageInstance.GetComponent<Image>();
            }

            m_milestoneImages[i].gameObject.transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Indices below the old milestone show unlocked sprites. The old index shows its locked sprite
    /// until UpdateNewMilestoneImage swaps it, and the rest show locked sprites. Names are set per
    /// index, not per object.
    /// </summary>
    private void UpdateImages()
    {
        for (var i = 0; i < m_milestoneCount; i++)
        {
            var image = m_milestoneImages[i];
            var gameObject = image.gameObject;

            // Images for unlocked milestones
            if (i < m_oldMilestone)
            {
                image.sprite = m_milestones[i].m_unlockedMilestoneIcon;
                gameObject.name = "unlocked";
                continue;
            }

            // Image for milestone in progress
            if (i == m_oldMilestone)
            {
                image.sprite = m_milestones[i].m_lockedMilestoneIcon;
                gameObject.name = m_unlockedImageName;
                continue;
            }

            // These are images for locked milestones
            image.sprite = m_milestones[i].m_lockedMilestoneIcon;
            gameObject.name = "locked";
        }
        
        
        m_currentMilestoneIcon.sprite = m_milestones[m_oldMilestone].m_unlockedMilestoneIcon;
    }

    public void UpdateNewMilestoneImage()
    {
        m_milestoneImages[m_oldMilestone].sprite = m_milestones[m_oldMilestone].m_unlockedMilestoneIcon;
    }

    public void StartNewHeightChange()
    {
        var startValue = m_milestones[m_oldMilestone].m_maxHeight;
        var targetValue = m_milestones[m_newMilestone].m_maxHeight;

        StartCoroutine(UpdateDynamicTextCoroutine(m_textNewHeightLimit, startValue, targetValue, m_textRollTime,
                                                  DynamicTextFormat.CommaSeparated));
    }

    /// <summary>
    /// Interpolates linearly in unscaled time and truncates to int. Example: 1000 to 2000 over 1 s
    /// reads 1250 after 0.25 s. The body runs at least once, and the exact target is written after
    /// the loop.
    /// </summary>
    public static IEnumerator UpdateDynamicTextCoroutine(Text text, int startValue, int targetValue, float duration,
                                                  DynamicTextFormat formatType)
    {
        var startTime = Time.unscaledTime;
        var endTime = Time.unscaledTime + duration;

        do
        {
            var value = startValue + (int)((targetValue - startValue) * (Time.unscaledTime - startTime) / duration);

            text.text = DynamicText<int>.FormatValue(value, formatType);

            yield return null;
        }
        while (Time.unscaledTime < endTime);
        text.text = DynamicText<int>.FormatValue(targetValue, formatType);
    }

    public void StartNewTargetPopulationChange()
    {
        var startValue = m_milestones[m_oldMilestone].m_maxPopulation;
        var targetValue = m_milestones[m_newMilestone].m_maxPopulation;

        StartCoroutine(UpdateDynamicTextCoroutine(m_textNextTarget, startValue, targetValue, m_textRollTime,
                                                  DynamicTextFormat.CommaSeparated));
    }
    
    public void Share()
    {
        MonoSingleton<ScenarioBasics>.Instance.SharePicture();
    }
}
}
