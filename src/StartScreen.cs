/*
 * Runs the booster-selection screen shown before play as a small state machine. The State setter
 * calls a Start method for the new value. Each Start method sets m_state itself, plays an Animator
 * clip and stores the follow-up state in m_animNextState, which OnFinishAnimation later applies;
 * QueueState adds a timed transition counted down in Update. Selection slots and icons are cloned
 * from template objects, and a 30-slot collection grid is built on demand. Leaving the screen
 * writes the chosen boosters to PlayerProfile, destroys this object and closes its
 * StartScreenPanel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Balancity
{
	public class StartScreen : MonoBehaviour
	{
		[Header("Components")]
		public GameObject       m_background;
		public Image            m_backgroundImage;

		[Header("Goals Components")]
		public GameObject       m_goalsTitle;
		public GameObject[]     m_goals;
		public Text[]           m_goalTexts;

		[Header("Booster Components")]
		public GameObject       m_selectedBoostersGroup;
		public GameObject       m_collection;
		public GameObject       m_collectionGrid;
		public GameObject       m_boosterIconTemplate;
		public GameObject       m_boosterSlotTemplate;

		[Header("Booster References")]
		public Sprite       m_emptySlot;
		public Sprite       m_lockedSlot;

		[Header("Play Button")]
		public GameObject       m_playButton;

		[Header("Animations")]
		public Animation m_myAnimations;
		public Animator m_myAnimator;
		public AnimationClip m_clipOpen;
		public AnimationClip m_clipCloseAll;
		public AnimationClip m_clipOpenCollection;
		public AnimationClip m_clipCloseFromCollection;

		public enum EState
		{
			None,
			ChangeToOpen,
			Open,
			ChangeToOpenCollection,
			OpenCollection,
			ChangeToFinishFromCollection,
			ChangeToFinish,
			Finish
		}

		/// <summary>
		/// Only the Start methods assign this; the State setter never stores a value itself.
		/// </summary>
		EState      m_state;
		/// <summary>
		/// Seconds left before m_nextState is applied; zero or less means nothing is queued.
		/// </summary>
		float       m_nextStateTimer;
		EState      m_nextState;
		/// <summary>
		/// State to enter when OnFinishAnimation is called; None means nothing is pending.
		/// </summary>
		EState      m_animNextState;
		static GameObject s_selectedObject = null;
		/// <summary>
		/// Static, so one selection is shared by every instance. Assigning first calls UnSelect on
		/// the previous object's BoosterIcon, if it has one.
		/// </summary>
		public static GameObject SelectedObject 
		{
			get
			{
				return s_selectedObject;
			}
			set
			{
				if (s_selectedObject != null)
				{
					BoosterIcon bi = s_selectedObject.GetComponent<BoosterIcon>();
					if (bi && bi.gameObject == s_selectedObject)
					{
						bi.UnSelect();
					}
				}
				s_selectedObject = value;
			}
		}

		BoosterIcon[] m_selectBoostersIcons;
		BoosterSlot[] m_selectBoosterSlots;

		BoosterSlot[] m_collectionBoosterSlots;
		StartScreenPanel m_ssp;


		int         m_goalsCount;

		/// <summary>
		/// Linear search that only has slots once SetupCollection has run; returns null when no
		/// slot holds bb.
		/// </summary>
		public BoosterSlot FindCollectionSlotFor(BoosterBase bb)
		{
			foreach(BoosterSlot bs in m_collectionBoosterSlots)
			{
				if (bs.BoosterBase == bb)
					return bs;
			}

			return null;
		}


		void Awake()
		{

		}

		void Start()
		{
			ResetMenu();
		}

		/// <summary>
		/// Counts down with unscaled time, so queued transitions still fire while Time.timeScale is
		/// zero. For example, QueueState(0.5f, Open) applies Open on the first frame where the
		/// summed deltas reach 0.5. A queued time of 0 or less never fires.
		/// </summary>
		void Update()
		{
			if (m_nextStateTimer > 0.0f)
			{
				m_nextStateTimer -= Time.unscaledDeltaTime;
				if (m_nextStateTimer <= 0.0f)
				{
					State = m_nextState;
				}
			}
		}

		public EState State
		{
			get
			{
				return m_state;
			}
			set
			{
				// Assigning the current state does nothing. None and ChangeToFinishFromCollection
				// have no case here, so assigning them changes nothing either.
				if (m_state != value)
				{
					switch(value)
					{
						case EState.None:
							break;
						case EState.ChangeToOpen:
							StartChangeToOpen();
							break;
						case EState.Open:
							StartOpen();
							break;
						case EState.ChangeToOpenCollection:
							StartChangeToOpenCollection();
							break;
						case EState.OpenCollection:
							StartOpenCollection();
							break;
						case EState.ChangeToFinish:
							StartChangeToFinish();
							break;
						case EState.Finish:
							StartFinish();
							break;
					}
				}
			}
		}

		/// <summary>
		/// Replaces any earlier queued state; only the latest call counts.
		/// </summary>
		public void QueueState(float time, EState state)
		{
			m_nextState = state;
			m_nextStateTimer = time;
		}

		public void OnSelectionSlotsCountChange()
		{
			AddSelectionSlot();
		}

		public static int MaxSlots {get{ return 10;} }

		/// <summary>
		/// Call after the unlocked count has grown by one. The slot at count minus one hides its
		/// unlock button, and a new locked slot is added at index count. For example, going from 3
		/// to 4 unlocked hides the button on slot 3 and creates slot 4 locked; at 10 unlocked no
		/// slot is added.
		/// </summary>
		void AddSelectionSlot()
		{
			var unlockedBuildSlotsCount = ProgressionManager.Instance.GetUnlockedBuildSlots();
			var boosterList = PlayerProfile.GetSelectedBoostersList();
			m_selectBoosterSlots[unlockedBuildSlotsCount - 1].DisplayUnlockButton(false);
			if (unlockedBuildSlotsCount < MaxSlots)
			{
				CreateSelectionSlot(unlockedBuildSlotsCount, unlockedBuildSlotsCount, boosterList);
			}
		}
		/// <summary>
		/// The slot is locked when i is not below the unlocked count. An icon is added only when
		/// the saved selection has an entry at i, so icon entries past the list stay null.
		/// </summary>
		void CreateSelectionSlot(int i, int unlockedBuildSlotsCount, List<BoosterBase> boosterList)
		{
			var go = Instantiate(m_boosterSlotTemplate, m_boosterSlotTemplate.gameObject.transform.parent);
			go.SetActive(true);
			m_selectBoosterSlots[i] = go.GetComponent<BoosterSlot>();
			Debug.Log("> " + i + "LOCKED:" + (i >= unlockedBuildSlotsCount) + "of " + unlockedBuildSlotsCount);
			m_selectBoosterSlots[i].SetupForSelection(this, i >= unlockedBuildSlotsCount);

			if (boosterList != null && i < boosterList.Count)
			{
				go = Instantiate(m_boosterIconTemplate, m_boosterIconTemplate.gameObject.transform.parent);
				go.SetActive(true);
				m_selectBoostersIcons[i] = go.GetComponent<BoosterIcon>();
				m_selectBoostersIcons[i].Setup(this, m_selectBoosterSlots[i], boosterList[i]);
			}
		}
		/// <summary>
		/// Destroys the previous icons and slots, then builds the unlocked count plus one slots,
		/// capped at MaxSlots. For example, 3 unlocked builds slots 0 to 3, with slot 3 locked.
		/// </summary>
		void CreateSelectionSlots()
		{
			s_selectedObject = null;
			var boosterList = PlayerProfile.GetSelectedBoostersList();

			//// Cleanup old UI
			if (m_selectBoostersIcons != null)
			{
				foreach(var i in m_selectBoostersIcons)
				{
					Destroy(i.gameObject);
				}
			}

			if (m_selectBoosterSlots != null)
			{
				foreach(var i in m_selectBoosterSlots)
				{
					Destroy(i.gameObject);
				}
			}

			// Create new UI
			m_selectBoostersIcons = new BoosterIcon[MaxSlots];
			m_selectBoosterSlots = new BoosterSlot[MaxSlots];
			var unlockedBuildSlotsCount = ProgressionManager.Instance.GetUnlockedBuildSlots();
			for (var i = 0; i < MaxSlots && i < unlockedBuildSlotsCount + 1; i++)
			{
				CreateSelectionSlot(i, unlockedBuildSlotsCount, boosterList);
			}


		}

		void ResetMenu()
		{
			m_state = EState.None;
			s_selectedObject = null;
			CreateSelectionSlots();


			// Templates are hidden after cloning, and each clone is activated explicitly.
			m_boosterIconTemplate.SetActive(false);
			m_boosterSlotTemplate.SetActive(false);
		}

		/// <summary>
		/// Builds 30 slots from BoosterVault.Instance.m_boosts, leaving slots empty past its
		/// length. A slot is locked when it has no booster, there is no unlocked list, or the
		/// booster is not in that list. Boosters already in the saved selection get no icon here;
		/// the rest get an icon that is hidden while locked.
		/// </summary>
		void SetupCollection()
		{
			var boosterList = PlayerProfile.GetSelectedBoostersList();

			m_collectionBoosterSlots = new BoosterSlot[30];

			BoosterBase[] unlockedBoosters = ProgressionManager.Instance.GetUnlockedBoosters();

			for (int i = 0; i < 30; ++i)
			{
				var go = Instantiate(m_boosterSlotTemplate, m_collectionGrid.transform);
				m_collectionBoosterSlots[i] = go.GetComponent<BoosterSlot>();
				go.SetActive(true);
				BoosterBase nextBooster = null;
				if (i < BoosterVault.Instance.m_boosts.Length)
				{
					nextBooster = BoosterVault.Instance.m_boosts[i];
				}
				bool isLocked = nextBooster == null || unlockedBoosters == null || Array.Find(unlockedBoosters, (BoosterBase b) =>
				{
					return (b == nextBooster);
				}
				) == false;
				m_collectionBoosterSlots[i].SetupForCollection(this, nextBooster, isLocked);
				if (nextBooster != null)
				{
					if (boosterList == null || !boosterList.Contains(nextBooster))
					{
						go = Instantiate(m_boosterIconTemplate, m_boosterIconTemplate.gameObject.transform.parent);
						go.SetActive(true);
						BoosterIcon icon = go.GetComponent<BoosterIcon>();
						icon.Setup(this, m_collectionBoosterSlots[i], nextBooster);
						icon.gameObject.SetActive(!isLocked);
					}
				}
			}
		}

		void StartChangeToOpen()
		{
			gameObject.SetActive(true);
			int idx = 0;
			// Compacts up to three goal descriptions, skipping null ones. For example, if only
			// goals 0 and 2 have text, texts 0 and 1 are filled, m_goalsCount is 2 and goal object
			// 2 is hidden.
			for (int i = 0; i < 3; ++i)
			{
				string desc = GoalsManager.Instance.GetGoalDescription(i);
				if (desc != null)
				{
					m_goalTexts[idx].text = desc;
					idx++;
				}
			}
			m_goalsCount = idx;
			for (;idx < 3; ++idx)
			{
				m_goals[idx].SetActive(false);
			}
			m_myAnimator.Play(m_clipOpen.name);
			m_state = EState.ChangeToOpen;
			m_animNextState = EState.Open;
		}

		void StartOpen()
		{
			m_state = EState.Open;
		}

		void StartChangeToOpenCollection()
		{
			SetupCollection();
			m_state = EState.ChangeToOpenCollection;
			m_myAnimator.Play(m_clipOpenCollection.name);
			m_animNextState = EState.OpenCollection;
		}

		void StartOpenCollection()
		{
			m_state = EState.OpenCollection;
		}

		/// <summary>
		/// The clip depends on the state being left: Open plays the close-all clip, and
		/// OpenCollection plays the close-from-collection clip and moves each collection icon to
		/// its own position. From any other state m_state stays as it is and no clip plays, but
		/// Finish is still queued.
		/// </summary>
		void StartChangeToFinish()
		{
			switch (m_state)
			{
				case EState.Open:
					m_state = EState.ChangeToFinish;
					m_myAnimator.Play(m_clipCloseAll.name);
					break;
				case EState.OpenCollection:
					m_state = EState.ChangeToFinishFromCollection;
					m_myAnimator.Play(m_clipCloseFromCollection.name);
					foreach (var c in m_collectionBoosterSlots)
					{
						if (c.Icon != null)
						{
							c.Icon.MoveTo(c.Icon.transform.position, 1.0f, 0f, 0f, 0.25f);
						}
					}
					break;
			}
			m_animNextState = EState.Finish;

			var bb = MonoSingleton<HudBuildButtons>.Instance.GetBuildButtonsToolbar();
			HudToolButton[]  buttons = bb.GetComponentsInChildren<HudToolButton>(true);

			// Rebuilds the saved selection in slot order from the filled slots and runs each
			// booster's onStartGame. Each icon moves toward the build button, and the fourth
			// argument grows by 0.05 per icon moved: 0.25, 0.30, 0.35.
			PlayerProfile.ResetSelectedBoosters();
			float i = 0.0f;
			foreach (var c in m_selectBoosterSlots)
			{
				if (c != null && c.Icon != null)
				{
					PlayerProfile.AddSelectedBoosterId(c.Icon.BoosterBase.m_boosterId);
					c.Icon.BoosterBase.onStartGame();
					c.Icon.MoveTo(MonoSingleton<HudBuildButtons>.Instance.GetBuildButton().transform.position, 0.5f, 0.25f, 0.25f + 0.05f*i, 0.25f);
					i++;
				}
				// Runs once per slot array entry, empty entries included.
				MonoSingleton<HudBuildButtons>.Instance.ActivateCostumeButtons();
			}
		}

		void StartFinish()
		{
			m_state = EState.Finish;
			// Destroy takes effect at the end of the frame, so the Close call below still runs.
			Destroy(this.gameObject);
			m_ssp.Close();
		}

		public void Open(StartScreenPanel ssp)
		{
			State = EState.ChangeToOpen;
			m_ssp = ssp;
		}

		public void OnPressStart()
		{

			// Ignored while closed, opening or finishing; any other state starts ChangeToFinish.
			switch (m_state)
			{
				case EState.None:
				case EState.ChangeToOpen:
				case EState.ChangeToFinish:
				case EState.Finish:
					break;
				default:
					State = EState.ChangeToFinish;
					break;
			}
		}


		public void OnFinishAnimation()
		{
			if (m_animNextState != EState.None)
			{
				// Cleared before applying, so a repeated call does nothing and the next Start
				// method can queue its own follow-up.
				var ns = m_animNextState;
				m_animNextState = EState.None;

				State = ns;
			}
		}

		public void OpenCollectionDialog()
		{
			// The collection opens only from the fully open state.
			if (m_state == EState.Open)
			{
				State = EState.ChangeToOpenCollection;
			}
		}

	}


}
