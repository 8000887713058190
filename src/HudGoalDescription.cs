/*
 * Drives a goal panel that slides in and out along the x axis through a ten-state machine. Calls
 * from the goals container and the game flow ask for a state through SetState. The matching
 * ChangeTo method updates the texts and queues a MoveTo tween. Each frame, Update advances that
 * tween, writes the x position to the RectTransform, and fades the progress text and open button
 * by position; when the tween ends, the queued next state is entered. On the achieved path,
 * animation clips play, and their end handlers lead to ClosingToFinished, which spawns coin
 * rewards before hiding. Setup must run first, as it binds the goal and resets the panel to
 * Closed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Balancity {



public class HudGoalDescription : MonoBehaviour {

  /// <summary>
  /// Seconds the panel holds fully shown after the start slide before closing.
  /// </summary>
  public float m_showAtStartWaitTime = 3.0f;
  /// <summary>
  /// Seconds the progress strip holds before closing.
  /// </summary>
  public float m_progressionWaitTime = 1.0f;
  public float m_achievedWaitTime = 2.0f;

  private enum EFilter { None, SlasticIn, SlasticOut };

  [Header("UI Components")]
  public Text m_descriptionText;
  public Text m_progressText;
  public Image m_check;
  public GameObject m_reward;
  public GameObject m_sucessSound;
  public GameObject m_background;
  public GameObject m_completeBackground;
  public GameObject m_openButton;
  public GameObject m_getRewardVFXPrefab;
  public Image m_openButtonImage;


  [Header("Animations")]
  public Animation m_animation;
  public AnimationClip m_clipShowAtStart;
  public AnimationClip m_clipShowAtProgress;
  public AnimationClip m_clipHideAtStart;
  public AnimationClip m_clipHideAtProgress;
  public AnimationClip m_clipAchieved;
  public AnimationClip m_clipHideAchieved;
  public AnimationClip m_clipAchievedTally;
  public AnimationClip m_clipCompleteCheckpoint;
  public AnimationClip m_clipShowReward;

  [Header("ANimation Filters")]
  public AnimationCurve m_filterIn;
  public AnimationCurve m_filterOut;


  [Header("Animation Positions")]
  public float m_totallyHiddenPosition = -500.0f;
  /// <summary>
  /// X positions of the anchored panel; the hidden and progress positions also set the fade range
  /// in Update.
  /// </summary>
  public float m_hiddenPosition = -500.0f;
  public float m_justShowProgressPosition = -300.0f;
  public float m_showAllPosition = 0.0f;

  [Header("Animation Timers")]
  public float m_showAllTime = 1.0f;
  public float m_showProgressionTime = 0.5f;
  public float m_completeTimeDisplay = 2.0f;
  /// <summary>
  /// Seconds the reward stays on screen before closing when the goal picks up automatically.
  /// </summary>
  public float m_rewardWaitTime = 5.0f;

  private HudGoalsContainer m_hgc;

  private GoalBase m_goalBase;
  private GoalBase.GoalTracker m_goalTracker;

  enum EState {Closed ,
		         OpeningAtStart,
				   OpenAtStart,
				 Closing,
		         OpeningForProgression,
		         	  OpenForProgression,
		         OpeningForAchieved,
		         	  OpenForAchieved,
		         ClosingToFinished,
		         	  Finished
  }

  /// <summary>
  /// Starts as Closed, the enum's first value, until Setup or a ChangeTo method sets it.
  /// </summary>
  private EState m_state;
  private bool m_started;

  /// <summary>
  /// Tween state shared by MoveTo, UpdateMovement and the ChangeTo methods; a length of zero means
  /// no tween is running.
  /// </summary>
  private float m_moveStartPosition;
  private float m_moveActualPosition;
  private float m_moveDesiredPosition;
  private float m_moveTimeLenght;
  private float m_moveCurrentTime;
  /// <summary>
  /// State that SetState enters once the current tween completes.
  /// </summary>
  private EState m_moveNextState;
  private EFilter m_moveAnimationFilter = EFilter.SlasticIn;

  private bool m_rewardAutoPickup = true;
  private bool m_hasDeliveredReward = false;
  private Vector3 m_lastPosOfCheckPoint;

  public void Start() {

  }

  public bool Started {
	  get {
		  return m_started;
	  }
  }

  /// <summary>
  /// The tween starts from wherever the panel is now, so an interrupted slide continues without a
  /// jump; a tween to the current position acts as a timer that only delays the move to nextState.
  /// </summary>
  private void MoveTo(float xPos, float time, EState nextState, EFilter animationFilter) {
    m_moveStartPosition = m_moveActualPosition;
    m_moveDesiredPosition = xPos;
    m_moveTimeLenght = time;
    m_moveCurrentTime = 0.0f;
    m_moveNextState = nextState;
    m_moveAnimationFilter = animationFilter;
    Debug.Log("Move from"+m_moveStartPosition+"to "+xPos+" in "+time+" to state "+nextState);
  }

  /// <summary>
  /// The fraction of elapsed time maps onto the distance. Example: from -500 to 0 over 1 s with no
  /// filter, after 0.5 s v is 0.5 and the position is -250.
  /// </summary>
  private void UpdateMovement(float dt) {
    m_moveCurrentTime += dt;
    if (m_moveTimeLenght > 0) {
      float v = m_moveCurrentTime/m_moveTimeLenght;
      // On completion the panel snaps to the target, and the length is zeroed before SetState, so
      // the next state's MoveTo can start a fresh tween without this one firing again.
      if(v >= 1.0f) {
	m_moveTimeLenght = 0.0f;
	m_moveActualPosition = m_moveDesiredPosition;
	SetState(m_moveNextState);
      } else {
	// Any filter other than None reshapes the fraction through m_filterIn.
	if(m_moveAnimationFilter != EFilter.None) {
	  v = m_filterIn.Evaluate(v);
	}

	m_moveActualPosition = m_moveStartPosition + v*(m_moveDesiredPosition-m_moveStartPosition);

      }

    }
  }

  /// <summary>
  /// Must be called before any Show method. It forces Closed directly, bypassing SetState's
  /// same-state check, and hides the panel until a start display activates it.
  /// </summary>
  public void Setup(GoalBase gb, GoalBase.GoalTracker gt, HudGoalsContainer hgc) {
    m_goalBase = gb;
    m_goalTracker = gt;
    m_hgc = hgc;
    ChangeToClosedState();
    m_started = false;
    m_reward.SetActive(false);
    m_sucessSound.SetActive(false);
    gameObject.SetActive(false);


    if(gb != null) {

      m_rewardAutoPickup = gb.m_autoPickup;

    }
  }

  /// <summary>
  /// A request for the current state is ignored, so each ChangeTo method runs only on a real
  /// change.
  /// </summary>
  private void SetState(EState state) {
    if(m_state != state) {

      Debug.Log("+ Change to:"+state);
      switch(state) {
      case EState.Closed: ChangeToClosedState(); break;
      case EState.OpeningAtStart: ChangeToOpeningAtStart(); break;
      case EState.OpenAtStart: ChangeToOpenAtStart(); break;
      case EState.Closing: ChangeToClosing(); break;
      case EState.OpeningForProgression: ChangeToOpeningForProgression(); break;
      case EState.OpenForProgression: ChangeToOpenForProgression(); break;
      case EState.OpeningForAchieved: ChangeToOpeningForAchieved(); break;
      case EState.OpenForAchieved: ChangeToOpenForAchieved(); break;
      case EState.ClosingToFinished: ChangeToClosingToFinished(); break;
      case EState.Finished: ChangeToFinished(); break;
      }
    } else {
      Debug.Log("+ Same state, dont chage!"+state);
    }
  }

  public bool HasFinished() {
    return m_state == EState.Finished;
  }
  /// <summary>
  /// Snaps all tween positions to hidden and stops any running tween.
  /// </summary>
  private void ChangeToClosedState() {
    m_state = EState.Closed;
    m_moveDesiredPosition = m_hiddenPosition;
    m_moveStartPosition = m_hiddenPosition;
    m_moveActualPosition = m_hiddenPosition;
    m_moveCurrentTime = 0.0f;
    m_moveTimeLenght = 0.0f;
    Debug.Log("CHaged to closed state");
  }

  public void UpdateDescription() {
    if(m_goalTracker != null) {
      m_descriptionText.text = m_goalTracker.GetGoalDescription();
      m_progressText.text = m_goalTracker.GetProgressDescription();
    }
  }
  private void ChangeToOpeningAtStart() {

    // Without a bound goal the request is dropped and the state stays as it was.
    if(m_goalTracker == null || m_goalBase == null) {
      return;
    }

    gameObject.SetActive(true);
    m_check.gameObject.SetActive(false);
    m_reward.gameObject.SetActive(false);
    m_completeBackground.SetActive(false);

    m_descriptionText.color = Color.white;
    m_descriptionText.text = m_goalTracker.GetGoalDescription();
    m_progressText.text = m_goalTracker.GetProgressDescription();

    m_state = EState.OpeningAtStart;
    // Started stays true until the next Setup.
    m_started = true;
    MoveTo(m_showAllPosition, m_showAllTime,  EState.OpenAtStart, EFilter.SlasticIn);

  }
  private void ChangeToOpenAtStart() {
    m_state = EState.OpenAtStart;
    // The target is the current position, so this only waits m_showAtStartWaitTime before Closing.
    MoveTo(m_showAllPosition, m_showAtStartWaitTime, EState.Closing, EFilter.None);
  }

  private void ChangeToClosing() {
    m_state = EState.Closing;
    MoveTo(m_hiddenPosition, m_showAllTime, EState.Closed, EFilter.SlasticOut);

  }
  private void ChangeToOpeningForProgression() {
    m_progressText.text = m_goalTracker.GetProgressDescription();
    // Start displays and the achieved sequence take priority: the progress text still refreshes,
    // but the panel does not move.
    switch(m_state) {
    case EState.OpeningAtStart:
    case EState.OpenAtStart:
    case EState.OpeningForAchieved:
    case EState.OpenForAchieved:
    case EState.ClosingToFinished:
    case EState.Finished:
	break;
    default:
      m_state = EState.OpeningForProgression;
      MoveTo(m_justShowProgressPosition, m_showProgressionTime, EState.OpenForProgression, EFilter.SlasticIn );
	break;
    }
  }
  private void ChangeToOpenForProgression() {
    // Once the achieved sequence has begun, the progress hold is skipped so it cannot send the
    // panel to Closing.
    switch(m_state) {
    case EState.OpeningForAchieved:
    case EState.OpenForAchieved:
    case EState.ClosingToFinished:
    case EState.Finished:
      Debug.Log("No Action");
	break;
    default:
      m_progressText.text = m_goalTracker.GetProgressDescription();
      m_state = EState.OpenForProgression;
      MoveTo(m_justShowProgressPosition, m_progressionWaitTime, EState.Closing, EFilter.None);
	break;
    }

  }
  private void ChangeToOpeningForAchieved() {
    m_progressText.text = m_goalTracker.GetProgressDescription();
    // While opening, progress updates and the container leave the achieved sequence alone and
    // Update blocks new goals.
    m_state = EState.OpeningForAchieved;
    MoveTo(m_showAllPosition, m_showAllTime, EState.OpenForAchieved, EFilter.SlasticIn );
  }

  private void ChangeToOpenForAchieved() {
    m_state = EState.OpenForAchieved;

    // The panel is already at the show position; from here the checkpoint clip's end handler
    // continues the sequence.
    m_animation.Play(m_clipCompleteCheckpoint.name, PlayMode.StopAll);
  }

  public bool HasDeliveredReward() {
    // Without a goal this reports true; with one, it is true only when the goal has rewards and
    // they were handed out.
    return m_goalBase? m_goalBase.HasRewards && m_hasDeliveredReward : true;
  }

  public void OnClipEndShowCheckpoint() {
    // Goals with rewards play the reward clip next; others hold for m_completeTimeDisplay and then
    // close.
    if(m_goalBase.HasRewards) {
      m_hasDeliveredReward = false;
      m_animation.Play(m_clipShowReward.name, PlayMode.StopAll);
    } else {
      MoveTo(m_showAllPosition, m_completeTimeDisplay, EState.ClosingToFinished, EFilter.None);
    }
  }

  public void OnClipEndShowReward() {
    // Without auto pickup the panel stays open until RecollectReward is called.
    if(m_goalBase.m_autoPickup) {
      MoveTo(m_showAllPosition, m_rewardWaitTime, EState.ClosingToFinished, EFilter.None);
    } else {
      Debug.Log("dot do auto pickup");
    }
  }

  private void ChangeToClosingToFinished() {
    // Rewards are spawned at most once here; EndOfGameSession can preset the flag to skip them.
    if(!m_hasDeliveredReward) {
      DeliverRewards();
    }
    m_state = EState.ClosingToFinished;
    m_reward.SetActive(false);
    MoveTo(m_hiddenPosition, m_showAllTime, EState.Finished, EFilter.None);
  }

  private void ChangeToFinished() {
	gameObject.SetActive(false);
    m_state = EState.Finished;
    m_moveActualPosition = m_hiddenPosition;

  }
  public void Update() {
    this.UpdateMovement(Time.deltaTime);

    // Only the x of the anchored position follows the tween.
    RectTransform rectTransform = this.gameObject.GetComponent<RectTransform>();

    Vector2 apos = rectTransform.anchoredPosition;
    apos.x = m_moveActualPosition;
    rectTransform.anchoredPosition = apos;

    // The fade fraction t runs from 0 at the hidden position to 1 at the progress position,
    // clamped. Example with defaults -500 and -300: at -400, t is 0.5, so the progress text and
    // the open button are both at alpha 0.5.
    float fullDist = m_justShowProgressPosition - m_hiddenPosition;
    float currentDist = m_moveActualPosition - m_hiddenPosition;

    float t = currentDist / fullDist;
    t = System.Math.Max(0.0f, t);
    t = System.Math.Min(1.0f, t);

    Color c;
    c = m_progressText.color;
    // During the end of the achieved sequence the progress text keeps its last alpha.
    if( m_state != EState.OpenForAchieved &&
	m_state != EState.ClosingToFinished &&
	m_state != EState.Finished) {
      c.a = t;
      m_progressText.color = c;
	}

	// The open button fades in as the panel hides.
	c = m_openButtonImage.color;
	c.a = 1f-t;
	m_openButtonImage.color = c;

    if(m_state == EState.OpenForAchieved ||
       m_state == EState.OpeningForAchieved ||
       m_state == EState.ClosingToFinished ) {

      // Called every frame in these states, with a two-second duration each time.
      GoalsManager.Instance.BlockNewGoalsFor(2.0f);
    }

  }

  public void EndOfGameSession() {
    Debug.Log("HGDescription - EndOfGameSession ");
    // A session that ends mid-achievement still pays out; any other state closes without spawning
    // rewards.
    switch(m_state) {
    case EState.OpeningForAchieved:
    case EState.OpenForAchieved:
      m_hasDeliveredReward = false;
      break;
    default:
      m_hasDeliveredReward = true;
      break;
    }

    SetState(EState.ClosingToFinished);
  }
  public void OnShowReward() {
  }

  /// <summary>
  /// Stores the check mark's world position at the time of the call.
  /// </summary>
  public void RememberPosOfCheckPoint() {
    m_lastPosOfCheckPoint = m_check.transform.position;
  }

  public void ShowProgression() {
    SetState(EState.OpeningForProgression);
  }

  public void ShowAchieved() {
    SetState(EState.OpeningForAchieved);

  }
  /// <summary>
  /// Ignored while the start display is already running or after the panel has finished.
  /// </summary>
  public void ShowGoalDescription() {
    Debug.Log("ShowGoalDescription at state"+m_state);
    switch(m_state) {
    case EState.OpeningAtStart:
    case EState.OpenAtStart:
    case EState.Finished:
	break;
    default:
      SetState(EState.OpeningAtStart);
	break;
    }
  }

  /// <summary>
  /// Forwards the tap to the container set in Setup.
  /// </summary>
  public void OnTapOpenButton() {

    m_hgc.OnTapOpenButton();

  }

  public void OpenFromContainer() {
    // Container requests yield to the achieved sequence and to a finished panel.
    switch(m_state) {
    case EState.OpeningForAchieved:
    case EState.OpenForAchieved:
    case EState.ClosingToFinished:
    case EState.Finished:
	break;
    default:
      SetState(EState.OpeningAtStart);
	break;
    }
  }

  public void CloseFromContainer() {
    switch(m_state) {
    case EState.OpeningForAchieved:
    case EState.OpenForAchieved:
    case EState.ClosingToFinished:
    case EState.Finished:
	break;
    default:
      SetState(EState.Closing);
	break;
    }
  }
  private void DeliverRewards() {
    // The reward object's position is treated as a screen point and converted to world space with
    // z set to 0; this is the spawn point for the doober and the effect.
    Camera cam = Camera.main;
    if(m_goalBase != null) {

      Vector3 sourcePos = m_reward.transform.position;
      sourcePos =	cam.ScreenToWorldPoint(sourcePos);
      sourcePos.z = 0;


      HudMenuManager menu = (HudMenuManager)BaseMenuManager.Instance;

      // Only a positive coin reward spawns a doober flying to the coin UI position and marks the
      // reward delivered; with no coins the flag stays false and no effect is spawned.
      if(m_goalBase.m_rewardCoins > 0) {

	GameObject o = Instantiate(ProgressionManager.Instance.GetGlobalConfig().GetUIReferences().m_dooberCoin, sourcePos, Quaternion.identity, menu.m_dooberCanvas.transform);
	if(o) {
	  Doober d = o.GetComponent<Doober>();
	  if(d != null) {
	    d.Set(
		  sourcePos,
              HudInfo.Instance.CoinUIPos,
		  m_goalBase.m_rewardCoins);
	  }
	}
	m_hasDeliveredReward = true;
      }
      if(m_hasDeliveredReward) {
        GameObject o = Instantiate(m_getRewardVFXPrefab, sourcePos, Quaternion.identity, menu.m_dooberCanvas.transform);
        if (o) {
            // The effect is removed after three seconds.
            Destroy(o, 3f);
        }
      }
    }
  }

  /// <summary>
  /// Manual pickup path; entering ClosingToFinished delivers any undelivered rewards.
  /// </summary>
  public void RecollectReward() {
    SetState(EState.ClosingToFinished);
  }
}




}
