/*
 * Drives the HUD build toolbar and turns single-finger touches into placing blocks, drilling them
 * out or dispatching choppers. Start links each build button to its level-0 prefab, drops build
 * buttons that have no prefab, and forces the toolbar to Hidden. Update runs the auto-hide timer
 * and the staggered toolbar fade. CheckToolAction is the public touch entry point and routes one
 * touch by the current tool mode. The pointer enter and exit callbacks let a press that drags off
 * a button spawn a ghost block. The ghost follows the finger, snaps to nearby level blocks and
 * becomes a real block on release. The shared results buffer, the ghost objects and the
 * m_onBlockButton sentinel values tie these paths together.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

namespace Balancity
{
    /// <summary>
    /// One instance through MonoSingleton; SpawnNewButtonHighlight reads its own prefab field back
    /// through Instance.
    /// </summary>
    public class HudBuildButtons : MonoSingleton<HudBuildButtons>
    {
        /// <summary>
        /// None lets a press only check chopper targets, BuildBlock works with a ghost and places
        /// blocks, and DestroyBlock drills a held block.
        /// </summary>
        public enum ToolMode
        {
            None,
            BuildBlock,
            DestroyBlock
        }

        [SerializeField]
        private AudioClip m_selectToolSound;

        [SerializeField]
        private AudioClip m_drillingBlockSound;

        [SerializeField]
        private float m_destroyBlockTime = 1f;

        [SerializeField]
        private GameObject m_buildDeniedPrefab;
        [SerializeField]
        private GameObject m_buildAreaPrefab;
        [SerializeField]
        private float m_touchRadiusDestroy = 0.03f;
        [SerializeField]
        private float m_touchRadiusBuild = 0.01f;

        [SerializeField]
        private GameObject m_buildButtonsToolbar;

        [SerializeField]
        private GameObject m_buttonNewHighlight;

        /// <summary>
        /// UI-space offset that shifts the drag point up and to the left of the finger while a
        /// build tool is dragged; CheckToolAction scales it by Screen.dpi/240 and ramps it in over
        /// 0.1 s.
        /// </summary>
        private Vector2 m_draggCursorFix = new Vector2(-50, 50);

        [SerializeField]
        private GameObject m_buildPanelArrow;

        /// <summary>
        /// Seconds after the toolbar reaches Showing, or after a build tool is picked, before it
        /// fades out on its own; zero or less turns auto-hide off.
        /// </summary>
        [SerializeField]
        private float m_hideButtonsWaitTime = 3f;

        /// <summary>
        /// Unscaled seconds the current touch has been held in a tool mode, reset on press and on
        /// release; the drag offset, the toolbar hiding, tap snapping and the drill timer all read
        /// it.
        /// </summary>
        private float m_draggingTime = 0f;

        /// <summary>
        /// When false, CheckButtonsToEnable leaves the button enabled states alone for outside code
        /// to set.
        /// </summary>
        private bool m_buttonsAutoMode = true;

        private ToolMode m_currentToolMode = ToolMode.None;
        private BlockType m_blockToBuildType = BlockType.Basic;

        private Vector3 m_buildWorldPosition = Vector3.zero;

        private int m_blockToBuildLevel = 0;

        /// <summary>
        /// Absolute Time.time at which Update fades the toolbar out; zero means no hide is pending.
        /// </summary>
        private float m_hideButtonsTimer = 0f;

        [SerializeField]
        private Image m_buildButtonImage;

        [SerializeField]
        private Button m_buildButton;

        [SerializeField]
        private Sprite m_buildButtonDefaultSprite;

        public GameObject GetBuildButtonsToolbar()
        {
            return m_buildButtonsToolbar;
        }
        public Button GetBuildButton()
        {
            return m_buildButton;
        }

        /// <summary>
        /// Toolbar fade states: Appearing and Hidding are timed fades of m_bbStateFadeTime seconds
        /// that end in Showing and Hidden.
        /// </summary>
        private enum BBState
        {
            Showing,
            Hidding,
            Hidden,
            Appearing,
        };
        /// <summary>
        /// Starts as Showing so that the forced hide in Start is a real state change.
        /// </summary>
        private BBState m_bbState = BBState.Showing;

        private float m_bbStateTimer = 0f;
        private float m_bbStateFadeTime = 0.1f;

        [SerializeField]
        private LayerMask m_chopperTargetLayerMask;
        [SerializeField]
        private LayerMask m_blocksLayerMask;

        /// <summary>
        /// Gathered in SingletonAwake, inactive ones included; Start nulls the slots of destroyed
        /// buttons, so every loop over this array skips null.
        /// </summary>
        private HudToolButton[] m_toolButtons;

        private GameInput m_input;
        private MainLoop m_mainLoop;

        /// <summary>
        /// True only while m_buildWorldPosition holds a ghost position that passed the build
        /// checks.
        /// </summary>
        private bool m_buildWorldPositionValid = false;

        /// <summary>
        /// Block type of the button under the pointer. BlockType.Basic doubles as "no button", and
        /// BlockType.Max marks the main build toggle button, so dragging out of a Basic tool button
        /// never starts a ghost.
        /// </summary>
        private BlockType m_onBlockButton = BlockType.Basic;
        private int m_onBlockButtonLevel = 0;
        private float m_onBlockButtonPressedTime = 0f;
        private HudToolButton m_onBlockButtonPressedRef = null;
        /// <summary>
        /// Set by CheckToolAction when the touch begins over a button; a pointer exit while this is
        /// still set and the touch is held counts as dragging off that button.
        /// </summary>
        private bool m_onBlockButtonJustPressed = false;

        private Vector2 m_onBlockButtonPressPos = new Vector2(0, 0);

        private bool m_buildButtonEnterJustPressed = false;

        /// <summary>
        /// Count of live per-button "new" highlights; the shared highlight on the build button
        /// exists while this is above zero.
        /// </summary>
        private int m_newButtonHighlightCounter = 0;
        private GameObject m_buildButtonNewHighlight = null;

        private bool m_blockTools = false;
        public bool BlockTools
        {
            get { return m_blockTools; }
            set { m_blockTools = value; }
        }

        /// <summary>
        /// Set when a long drag hides the toolbar, so that the release brings it back.
        /// </summary>
        bool m_showBuildingToolsAfterDrag = false;

        /// <summary>
        /// Latches once two or more fingers touch; CheckToolAction ignores input until all are
        /// lifted.
        /// </summary>
        bool m_tooManyFingers = false;

        protected override void SingletonAwake()
        {
            // Passing true includes inactive buttons, so buttons on a hidden toolbar are still
            // registered.
            m_toolButtons = GetComponentsInChildren<HudToolButton>(true);
        }

        private void Start()
        {
            m_input = MonoSingleton<GameInput>.Instance;
            m_mainLoop = MonoSingleton<MainLoop>.Instance;

            // Every build button whose block type has a setup gets that type's level-0 prefab; the
            // other buttons keep what they already had.
            BlocksSetup blocksSetup = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup();

            for (int i = 0; i < (int)BlockType.Max; ++i)
            {
                BlocksSetup.BlockTypeSetup blockTypeSetup = blocksSetup.GetBlockTypeSetup((BlockType)i);
                if (blockTypeSetup != null)
                {
                    HudToolButton toolButton = GetToolButton(ToolMode.BuildBlock, blockTypeSetup.m_type);
                    if (toolButton != null)
                    {
                        toolButton.ToolPrefab = blockTypeSetup.m_levels[0].m_prefab;
                    }
                }
            }
 
            // Build buttons still without a prefab are removed, except SpecialBuilding, whose
            // level comes from MainLoop in SelectTool. The slot is nulled because Destroy only
            // takes effect later in the frame.
            for (int i = 0; i < m_toolButtons.Length; ++i)
            {
                var button = m_toolButtons[i];
                
                if (button.GetToolMode() == ToolMode.BuildBlock && button.GetBlockType() != BlockType.SpecialBuilding)
                {
                    if (button.ToolPrefab == null)
                    {
                        m_toolButtons[i] = null;
                        Destroy(button.gameObject);
                    }
                }
            }
           
            // Enables buttons for the current milestone, then jumps the toolbar to Hidden with no
            // fade.
            CheckButtonsToEnable();
			HideBuildButtons(true);
		}

		private void Update()
		{
			// Fires once per schedule: with a wait time of 3 scheduled at Time.time 10, the
			// toolbar starts fading out at 13 and the timer is cleared.
			if (m_hideButtonsTimer != 0 && m_hideButtonsTimer <= Time.time)
			{
				HideBuildButtons(false);
				m_hideButtonsTimer = 0;
			}
			UpdateButtonsState();

		}

		protected override void SingletonDestroy()
		{
			// The ghost objects are separate scene objects, so they are destroyed here along with
			// the singleton.
			DestroyGhostBlock();
			base.SingletonDestroy();
		}

		/// <summary>
		/// Every tool change discards the current ghost first, so a ghost never outlives the tool
		/// that made it.
		/// </summary>
		public void SelectTool(ToolMode mode, BlockType blockType = BlockType.Basic, int blockLevel = 0)
		{
			DestroyGhostBlock();
			m_currentToolMode = mode;
			if (mode != ToolMode.None)
			{
				MonoSingleton<AudioManager>.Instance.PlayClip2d(m_selectToolSound, false);
			}

			switch (mode)
			{
				case ToolMode.None:
					{
						SetSelectedButton(null);
					}
					break;

				case ToolMode.BuildBlock:
					{
						// Picking a build tool restarts the auto-hide countdown.
						ScheduleHideButtons();
						m_blockToBuildType = blockType;
						if (blockType == BlockType.SpecialBuilding)
						{
							// SpecialBuilding ignores blockLevel and takes its level from
							// MainLoop.
							m_blockToBuildLevel = m_mainLoop.GetSpecialBuildingLevelToBuild();
						}
						else
						{
							m_blockToBuildLevel = blockLevel;
							// The tutorial text for a block type is recorded as shown only when
							// Advisor reports that it displayed it, so a refused display is tried
							// again on the next selection.
							if (MonoSingleton<ProgressionManager>.Instance.HasShownFTUEBlockText(blockType.ToString()) == false)
							{
								if (MonoSingleton<Advisor>.Instance.ShowTutorialBlockText(blockType))
								{
									MonoSingleton<ProgressionManager>.Instance.AddShownFTUEBlockText(blockType.ToString());
								}
							}

						}
					}
					break;

				case ToolMode.DestroyBlock:
					{
						// Drilling fades the toolbar out. Reaching Showing drops a destroy tool
						// back to None, so drilling and a fully shown toolbar do not coexist.
						HideBuildButtons(false);
					}
					break;
			}
		}

		/// <summary>
		/// Passing null deselects every button and restores the default icon; a selected build tool
		/// copies its sprite onto the main build button.
		/// </summary>
		public void SetSelectedButton(HudToolButton selected)
		{
			foreach (HudToolButton button in m_toolButtons)
			{
				if (button == null)
				{
					continue;
				}
				button.SetSelected(button == selected);
			}

			if (selected != null && selected.GetToolMode() == ToolMode.BuildBlock)
			{
				UpdateBuildButtonIcon(selected.GetSelectedSprite());
			}
			else
			{
				UpdateBuildButtonIcon(m_buildButtonDefaultSprite);
			}
		}

		void UpdateBuildButtonIcon(Sprite sprite)
		{
			m_buildButtonImage.sprite = sprite;

			// The pressed and highlighted sprites follow the new icon so the button does not flash
			// back to old art, while the disabled sprite is kept.
			SpriteState ss = new SpriteState();
			ss.pressedSprite = sprite;
			ss.highlightedSprite = sprite;
			ss.disabledSprite = m_buildButton.spriteState.disabledSprite;

			m_buildButton.spriteState = ss;
		}

		/// <summary>
		/// Pointer-enter handler for the main build toggle button; it sets m_onBlockButton to the
		/// Max marker because no block type belongs to that button.
		/// </summary>
		public void OnPointerEnterBuildToggleButton()
		{
			m_onBlockButtonPressedTime = 0;
			m_onBlockButtonJustPressed = false;
			GameInput.TouchState touchState = m_input.GetTouchState(0);
			m_onBlockButtonPressPos = touchState.UIPos;
			m_onBlockButton = BlockType.Max; // Invalidate for not HudToolButtons
		}

		public void OnPointerExitBuildToggleButton()
		{
			if (m_onBlockButton == BlockType.Max)
			{
				// Dragging off the toggle button with a non-Basic build tool already chosen and no
				// ghost yet spawns a ghost under the finger. The position is left invalid, so a
				// release before the next drag update discards the ghost instead of building.
				if (!m_input.IMIsMainTouchReleased() && m_currentToolMode == ToolMode.BuildBlock && m_blockToBuildType != BlockType.Basic && m_onBlockButtonJustPressed && m_ghostBlock == null)
				{
					GameInput.TouchState touchState = m_input.GetTouchState(0);
					Vector2 worldTouchPosition = touchState.WorldPos();
					Vector3 tempBlockPosition = worldTouchPosition;
					CreateGhostBlock(ref tempBlockPosition);
					m_buildWorldPositionValid = false;

				}
				m_onBlockButton = BlockType.Basic;
				m_onBlockButtonPressedRef = null;
				m_onBlockButtonJustPressed = false;
			}

		}

		/// <summary>
		/// Remembers which tool button the pointer is over and where, and clears the press flag so
		/// only a press that starts here counts.
		/// </summary>
		public void OnPointerEnterToolButton(BlockType blockType, int blockLevel, HudToolButton hudToolButton)
		{
			m_onBlockButtonPressedTime = 0;
			m_onBlockButton = blockType;
			m_onBlockButtonLevel = blockLevel;
			m_onBlockButtonPressedRef = hudToolButton;
			m_onBlockButtonJustPressed = false;

			GameInput.TouchState touchState = m_input.GetTouchState(0);
			m_onBlockButtonPressPos = touchState.UIPos;
		}

		/// <summary>
		/// Acts only if the exit belongs to the button that was entered last.
		/// </summary>
		public void OnPointerExitToolButton(BlockType blockType)
		{
			if (blockType == m_onBlockButton)
			{
				// Drag-out from a tool button requires the touch to still be down, the press to
				// have begun over this button, no ghost yet, a fully shown toolbar and a type
				// other than the Basic value. It then selects the tool and spawns its ghost in one
				// gesture.
				if (!m_input.IMIsMainTouchReleased() && m_onBlockButtonJustPressed && m_ghostBlock == null && m_bbState == BBState.Showing && m_onBlockButton != BlockType.Basic)
				{
					GameInput.TouchState touchState = m_input.GetTouchState(0);
					Vector3 worldTouchPosition = touchState.WorldPos();


					SelectTool(ToolMode.BuildBlock, m_onBlockButton, m_onBlockButtonLevel);
					SetSelectedButton(m_onBlockButtonPressedRef);
					CreateGhostBlock(ref worldTouchPosition);
					m_buildWorldPositionValid = false;

				}
				m_onBlockButton = BlockType.Basic;
				m_onBlockButtonPressedRef = null;
				m_onBlockButtonJustPressed = false;
			}
		}

		/// <summary>
		/// activeSelf stays true during Hidding, so toggling during a fade-out asks to hide again,
		/// and that request is ignored.
		/// </summary>
		public void ToggleBuildButtons()
		{
			ShowBuildButtons(!m_buildButtonsToolbar.activeSelf, false);
		}

		public void HideBuildButtons(bool forceState)
		{
			ShowBuildButtons(false, forceState);
		}

		/// <summary>
		/// Advances the running fade, if any, and sets the alpha of every CanvasRenderer under the
		/// toolbar.
		/// </summary>
		void UpdateButtonsState()
		{
			float dt = Time.deltaTime;
			if (m_bbStateTimer > 0)
			{
				m_bbStateTimer -= dt;

				// t is the remaining fraction of the fade, inverted for Appearing so that it
				// always means visibility, then clamped to 0..1.
				float t = m_bbStateTimer / m_bbStateFadeTime;
				if (m_bbState == BBState.Appearing)
				{
					t = 1 - t;
				}
				t = System.Math.Max(t, 0);
				t = System.Math.Min(t, 1);

				CanvasRenderer[] canvases = m_buildButtonsToolbar.GetComponentsInChildren<CanvasRenderer>();
				float buttonMin = 100000000f;
				float buttonMax = -100000000f;
				foreach (CanvasRenderer canvas in canvases)
				{
					buttonMax = System.Math.Max(canvas.transform.position.x, buttonMax);
					buttonMin = System.Math.Min(canvas.transform.position.x, buttonMin);
				}
				float buttonTotalWidth = buttonMax - buttonMin;

				foreach (CanvasRenderer canvas in canvases)
				{
					float alpha = t;
					// Staggered fade: each canvas x is normalised across the toolbar, and its
					// alpha is t times a factor from 5 at the leftmost to 1 at the rightmost,
					// clamped. At t = 0.4 the left and middle canvases sit at 1 and the rightmost
					// at 0.4, so the right end fades first when hiding and the left end is full
					// first when showing.
					alpha *= 1 + 4 * (1 - (canvas.transform.position.x - buttonMin) / buttonTotalWidth);
					alpha = System.Math.Max(alpha, 0);
					alpha = System.Math.Min(alpha, 1);

					canvas.SetAlpha(alpha);
				}

				// The state changes only once the timer has run out; a fade into Showing or Hidden
				// then applies that state's side effects.
				if (m_bbStateTimer <= 0)
				{
					switch (m_bbState)
					{
						case BBState.Appearing:
							SetStateBuildButtons(BBState.Showing);
							break;
						case BBState.Hidding:
							SetStateBuildButtons(BBState.Hidden);
							break;
					}
				}
			}
		}

		/// <summary>
		/// A request for the current state is ignored. Appearing from Showing and Hidding from
		/// Hidden are also ignored, so no fade restarts needlessly.
		/// </summary>
		void SetStateBuildButtons(BBState newState)
		{
			if (newState != m_bbState)
			{
				switch (newState)
				{
					case BBState.Appearing:
						if (m_bbState != BBState.Showing)
						{
							// Appearing from Hidden or Hidding restarts the fade at zero
							// visibility and reactivates the toolbar so its canvases can be faded.
							m_bbStateTimer = m_bbStateFadeTime;
							m_buildButtonsToolbar.SetActive(true);
							m_buildPanelArrow.SetActive(true);
						}
						else
						{
							return; // Don't change state if already Showing
						}
						break;

					case BBState.Hidden:
						// Deactivates at once; after a Hidding fade this ends it, and for a forced
						// hide it is instant.
						m_buildButtonsToolbar.SetActive(false);
						m_buildPanelArrow.SetActive(false);
						break;

					case BBState.Hidding:
						if (m_bbState != BBState.Hidden)
						{
							m_bbStateTimer = m_bbStateFadeTime;
						}
						else
						{
							// Don't change state if already Hidden
							return;
						}
						break;

					case BBState.Showing:
						m_buildButtonsToolbar.SetActive(true);
						m_buildPanelArrow.SetActive(true);
						// Reaching Showing restarts auto-hide and drops a destroy tool.
						ScheduleHideButtons();

						if (m_currentToolMode == ToolMode.DestroyBlock)
						{
							SelectTool(ToolMode.None);
						}
						break;


				}
				m_bbState = newState;
			}


		}

		/// <summary>
		/// forceState jumps straight to Showing or Hidden; otherwise the timed Appearing or Hidding
		/// fade runs.
		/// </summary>
		void ShowBuildButtons(bool bShow, bool forceState)
		{
			if (forceState)
			{
				SetStateBuildButtons(bShow ? BBState.Showing : BBState.Hidden);
			}
			else//Lerp
			{

				SetStateBuildButtons(bShow ? BBState.Appearing : BBState.Hidding);

			}
		}

		/// <summary>
		/// Only writes the deadline; Update performs the hide.
		/// </summary>
		void ScheduleHideButtons()
		{
			if (m_hideButtonsWaitTime > 0)
			{
				m_hideButtonsTimer = Time.time + m_hideButtonsWaitTime;
			}
		}

		/// <summary>
		/// While a milestone building is required (index 0 or more), only SpecialBuilding is
		/// enabled and every other build button is disabled. Otherwise the ordinary types are
		/// enabled, and the capped ones follow the counts below.
		/// </summary>
		public void CheckButtonsToEnable()
		{

			if (!m_buttonsAutoMode)
			{
				return;
			}
			int level = MonoSingleton<MainLoop>.Instance.CurrentMilestone;
			int perkBuilding = MonoSingleton<MainLoop>.Instance.GetMilestoneBuildingRequired();

			// The destroy tool is registered under the default Basic block type and is always
			// enabled here.
			GetToolButton(ToolMode.DestroyBlock, BlockType.Basic).SetEnabled(true, false);

			bool hasAnyBuilding = perkBuilding >= 0;
			EnableBlockButton(BlockType.SpecialBuilding, hasAnyBuilding);
			EnableBlockButton(BlockType.Residential, !hasAnyBuilding);
			EnableBlockButton(BlockType.Office, !hasAnyBuilding);
			
			EnableBlockButton(BlockType.PowerPlant, !hasAnyBuilding);
			EnableBlockButton(BlockType.Windmill, !hasAnyBuilding);

			EnableBlockButton(BlockType.Terrace, !hasAnyBuilding);
			EnableBlockButton(BlockType.Tree, !hasAnyBuilding);
			EnableBlockButton(BlockType.Highway, !hasAnyBuilding);
			EnableBlockButton(BlockType.Elevator, !hasAnyBuilding);
			EnableBlockButton(BlockType.SolarPlant, !hasAnyBuilding);

			// Service buildings are capped by milestone: at CurrentMilestone 2 the FireStation
			// button stays enabled while 2 or fewer exist. TrainStation and PlaneTunnel allow one
			// each, and ControlTower needs exactly one PlaneTunnel and no tower yet.
			EnableBlockButton(BlockType.FireStation, !hasAnyBuilding && (MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.FireStation)) <= level);
			EnableBlockButton(BlockType.Hospital, !hasAnyBuilding && (MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.Hospital)) <= level);
			EnableBlockButton(BlockType.PoliceStation, !hasAnyBuilding && (MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.PoliceStation)) <= level);
			EnableBlockButton(BlockType.TrainStation, !hasAnyBuilding && MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.TrainStation) == 0);
			EnableBlockButton(BlockType.PlaneTunnel, !hasAnyBuilding && MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.PlaneTunnel) == 0);
			EnableBlockButton(BlockType.ControlTower, !hasAnyBuilding && MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.PlaneTunnel) == 1 && MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.ControlTower) == 0);
		}

		/// <summary>
		/// Missing buttons, such as ones removed in Start, are skipped.
		/// </summary>
		public void EnableBlockButton(BlockType blockType, bool enabled, bool forceHighlight = false)
		{
			HudToolButton button = GetToolButton(ToolMode.BuildBlock, blockType);
			if (button != null)
			{
				button.SetEnabled(enabled, forceHighlight);
			}
		}

		public void EnableAllButtons(bool enabled, bool forceHighlight = false)
		{
			foreach (HudToolButton hudButton in m_toolButtons)
			{
				if (hudButton == null)
				{
					continue;
				}
				hudButton.SetEnabled(enabled, forceHighlight);
			}
		}

		/// <summary>
		/// Turning auto mode back on immediately reapplies the milestone rules.
		/// </summary>
		public void SetButtonsAutoMode(bool enabled)
		{
			m_buttonsAutoMode = enabled;
			CheckButtonsToEnable();
		}


		/// <summary>
		/// Linear search that returns the first button matching both the tool mode and the block
		/// type, or null.
		/// </summary>
		public HudToolButton GetToolButton(ToolMode mode, BlockType block = BlockType.Basic)
		{
			foreach (HudToolButton hudButton in m_toolButtons)
			{
				if (hudButton == null)
				{
					continue;
				}
				if (hudButton.GetToolMode() == mode && hudButton.GetBlockType() == block)
				{
					return hudButton;
				}
			}
			return null;
		}

		/// <summary>
		/// Parents a new highlight to the given transform and centres it through anchoredPosition.
		/// </summary>
		GameObject SpawnNewButtonHighlight(Transform button)
		{
			GameObject highLight = GameObject.Instantiate<GameObject>(MonoSingleton<HudBuildButtons>.Instance.m_buttonNewHighlight);
			RectTransform rectTransform = highLight.GetComponent<RectTransform>();
			rectTransform.parent = button;
			rectTransform.anchoredPosition = new Vector2(0, 0);
			return highLight;
		}

		/// <summary>
		/// The caller owns the returned per-button highlight. Only the shared highlight on the
		/// build button is kept here, and it is created on the first add.
		/// </summary>
		public GameObject AddNewButtonHighlight(Transform button)
		{
			if (m_newButtonHighlightCounter == 0)
			{
				m_buildButtonNewHighlight = SpawnNewButtonHighlight(m_buildButtonImage.transform);
			}
			++m_newButtonHighlightCounter;

			return SpawnNewButtonHighlight(button);
		}

		/// <summary>
		/// Each call must pair with AddNewButtonHighlight; the shared highlight goes when the count
		/// returns to zero. The caller's per-button object is not destroyed here.
		/// </summary>
		public void RemoveNewButtonHighlight(Transform button)
		{
			--m_newButtonHighlightCounter;
			if (m_newButtonHighlightCounter == 0)
			{
				Destroy(m_buildButtonNewHighlight);
				m_buildButtonNewHighlight = null;
			}
		}

		/// <summary>
		/// Shared scratch buffer for the non-allocating 2D queries; it holds at most 5 hits, and
		/// each query overwrites what the last one left.
		/// </summary>
		Collider2D[] results = new Collider2D[5];

		/// <summary>
		/// Returns true whenever any collider on the chopper layer lies under the point. Every hit
		/// is processed: a chopper is dispatched to each target, and the advisor's missing-chopper
		/// text is shown when a dispatch fails. A true result makes a build press at that point do
		/// nothing.
		/// </summary>
		bool CheckForChopperTarget(Vector3 worldPos)
		{
			int numFindings = Physics2D.OverlapPointNonAlloc(new Vector2(worldPos.x, worldPos.y), results, m_chopperTargetLayerMask.value);
			if (numFindings == 0)
			{
				return false;
			}
			for (int i = 0; i < numFindings; ++i)
			{
				var collider = results[i];

				ChopperTarget target = results[i].GetComponent<ChopperTarget>();
				if (target == null)
				{
					Debug.LogError("No chopper target in object " + collider.gameObject.name);
					continue;
				}
				ChopperTarget.Type targetType = target.GetTargetType();
				if (!MonoSingleton<ChopperManager>.Instance.DispatchChopper(target))
				{
					MonoSingleton<Advisor>.Instance.ShowChopperMissingText(targetType);
				}
			}

			return true;
		}

		/// <summary>
		/// Per-touch tool logic. Order matters: blocking and finger count come first, then tap
		/// actors, button-press tracking, the drag offset and toolbar hiding, and finally the
		/// per-mode handling of press, release and hold.
		/// </summary>
		public void CheckToolAction()
		{
			if (m_blockTools)
			{
				return;
			}

			if (m_tooManyFingers)
			{
				// Wait until fingers are released
				if (m_input.TouchCount == 0)
				{
					m_tooManyFingers = false;
				}

				return;
			}

			// Zero touches or several touches cancel the ghost, the drill and the stored build
			// position.
			if (m_input.TouchCount != 1)
			{
				if (m_input.TouchCount > 1)
				{
					m_tooManyFingers = true;
				}

				DestroyGhostBlock();
				StopDestroyBlock();
				m_buildWorldPositionValid = false;

				return;
			}


			GameInput.TouchState touchState = m_input.GetTouchState(0);

			Vector2 uiTouchPosition = touchState.UIPos;

			// A press taken by a TapActor stops here, before any tool sees it.
			if (touchState.JustPressed)
			{
				if (TapActor.CheckTap(touchState.WorldPos().x, touchState.WorldPos().y))
				{
					return;
				}
			}

			// While no ghost exists and the pointer is over a tool button with the toolbar shown,
			// or over the toggle button in any state, this records whether the press started
			// there; the OnPointerExit handlers use it to detect a drag-out.
			if (m_ghostBlock == null && ((m_bbState == BBState.Showing || m_onBlockButton == BlockType.Max) && m_onBlockButton != BlockType.Basic))
			{
				if (touchState.JustPressed)
				{
					m_onBlockButtonJustPressed = true;
				}
				else if (touchState.JustReleased)
				{
					m_onBlockButtonJustPressed = false;
				}
			}
			else
			{
				m_onBlockButtonPressedTime = 0;
			}

			Vector2 worldTouchPosition = touchState.WorldPos();

			// After 0.1 s of dragging a build tool, the world point is shifted by the cursor fix
			// so the ghost sits clear of the finger. The shift ramps from 0 to full over the next
			// 0.1 s and scales by dpi/240, with 240 used when dpi is unknown. At dpi 480 and 0.15
			// s: y 0.5, factor 1, shift (-50, +50).
			if (m_draggingTime > 0.1f && m_currentToolMode == ToolMode.BuildBlock)
			{
				float y = m_draggingTime - 0.1f;
				y /= 0.1f;
				y = System.Math.Min(y, 1);

				float dpi = Screen.dpi;
				if (dpi <= 0.0f)
					dpi = 240.0f;

				float dpiFactor = dpi / 240.0f;
				dpiFactor *= y;
				uiTouchPosition.x += m_draggCursorFix.x * dpiFactor;
				uiTouchPosition.y += m_draggCursorFix.y * dpiFactor;
				worldTouchPosition = GameInput.TouchState.UIToWorldPos(uiTouchPosition.x, uiTouchPosition.y, 0.0f);


				// After 0.5 s of dragging a ghost, pulling the point below the toolbar's first
				// child fades the toolbar out so it stops covering the drop area; the release
				// brings it back.
				if (m_draggingTime > 0.5f && m_ghostBlock != null)
				{
				
					GameObject buildPanel = m_buildButtonsToolbar.transform.GetChild(0).gameObject;
					if (m_bbState == BBState.Appearing || m_bbState == BBState.Showing)
					{
						if (uiTouchPosition.y < buildPanel.transform.position.y)
						{
						
							// show all buildings
							ShowBuildButtons(false, false);

							m_showBuildingToolsAfterDrag = true;
						}
					}
				}
			}

			if (touchState.JustReleased && m_showBuildingToolsAfterDrag)
			{
				ShowBuildButtons(true, false);
				m_showBuildingToolsAfterDrag = false;
			}

			// On release the last snapped ghost position replaces the raw finger position, so the
			// block lands where the ghost was shown and the overlap test below checks that spot.
			if (m_currentToolMode == ToolMode.BuildBlock && m_buildWorldPositionValid && touchState.JustReleased)
			{
				worldTouchPosition = m_buildWorldPosition;
			}

			// With no tool, a press only checks chopper targets, and presses over UI are ignored
			// outside test mode.
			if (m_currentToolMode == ToolMode.None)
			{
				m_draggingTime = 0;
				if (EventSystem.current.IsPointerOverGameObject(touchState.TouchId) && !MonoSingleton<GameInput>.Instance.TestModeEnabled)
				{
					return;
				}

				// Check for chopper target
				if (touchState.JustPressed)
				{
					CheckForChopperTarget(worldTouchPosition);
				}

				// Reset building position
				m_buildWorldPositionValid = false;

			}
			else
			{
				BaseBlock tappedBlock = null;
				float radius = m_currentToolMode == ToolMode.DestroyBlock ? m_touchRadiusDestroy : m_touchRadiusBuild;

				// The circle radius scales with camera zoom. With several hits, a block under the
				// exact point wins if there is one; otherwise the first circle hit is used.
				int overlapCount = Physics2D.OverlapCircleNonAlloc(worldTouchPosition, MonoSingleton<CameraController>.Instance.GetCurrentZoom() * radius, results, m_blocksLayerMask.value);
				if (overlapCount > 0)
				{
					Collider2D groundCollider = results[0];
					if (overlapCount > 1)
					{
						int pointOverlapCount = Physics2D.OverlapPointNonAlloc(worldTouchPosition, results, m_blocksLayerMask.value);
						Debug.Log("pointOverlapCount got " + pointOverlapCount + " contacts ");
						if (pointOverlapCount > 0)
						{
							groundCollider = results[0];
						}
					}
					tappedBlock = groundCollider.GetComponent<BaseBlock>();
				}
				// Building needs an empty circle and a y between 0 and MainLoop.HeightLimit
				// inclusive.
				bool canBuildAtPos = (overlapCount == 0 && (worldTouchPosition.y >= 0 && worldTouchPosition.y <= m_mainLoop.HeightLimit));

				if (touchState.JustPressed)
				{
					// Drill and drag timing start at the press.
					m_draggingTime = 0;
					if (EventSystem.current.IsPointerOverGameObject(touchState.TouchId) && !MonoSingleton<GameInput>.Instance.TestModeEnabled)
					{
						return;
					}

					bool chopperTarget = CheckForChopperTarget(worldTouchPosition);

					switch (m_currentToolMode)
					{
						case ToolMode.DestroyBlock:
							StartDestroyBlock(tappedBlock);
							break;

						case ToolMode.BuildBlock:
							// A chopper target under the finger uses up the press, and no ghost is
							// made.
							if (chopperTarget || !canBuildAtPos)
							{
								m_buildWorldPositionValid = false;
								return;
							}
							else
							{
								Vector3 worldPosTemp = worldTouchPosition;
								if (CreateGhostBlock(ref worldPosTemp))
								{
									m_buildWorldPositionValid = true;
									m_buildWorldPosition = worldPosTemp;
								}
								else
								{
									m_buildWorldPositionValid = false;
								}
							}
							break;
					}
				}
				else if (touchState.JustReleased)
				{
					switch (m_currentToolMode)
					{
						case ToolMode.DestroyBlock:
							m_draggingTime = 0;
							StopDestroyBlock();
							break;

						case ToolMode.BuildBlock:
							if (m_ghostBlock != null)
							{
								// A release on a blocked or unconfirmed spot logs why and drops
								// the ghost without building.
								if (!canBuildAtPos || !m_buildWorldPositionValid)
								{
									string msg = "Coudnt build cb:" + canBuildAtPos + " bwpv:" + m_buildWorldPositionValid + " because: ";
									if (overlapCount != 0)
									{
										msg += " Contact count is " + overlapCount;
									}
									if (worldTouchPosition.y < 0)
									{
										msg += " worldposition is under zero";
									}
									if (worldTouchPosition.y > m_mainLoop.HeightLimit)
									{
										msg += " world position is over height limit";
									}
									Debug.Log(msg);
									DestroyGhostBlock();
									return;
								}
								//Tap snapper for blocks behind
								if (m_draggingTime < 0.3f)
								{
									worldTouchPosition = CheckTapSnap(worldTouchPosition);
									Debug.Log("Snap the position to " + worldTouchPosition);
								}
								m_draggingTime = 0;
								DestroyGhostBlock();
								RunToolBuildBlock(worldTouchPosition);
								m_buildWorldPositionValid = false;
							}
							break;

						default:
							m_draggingTime = 0;
							break;
					}
				}
				else
				{
					// Unscaled time keeps the hold timer running even when Time.timeScale is
					// slowed or zero.
					m_draggingTime += Time.unscaledDeltaTime;

					switch (m_currentToolMode)
					{
						case ToolMode.DestroyBlock:
							UpdateDestroyBlock(tappedBlock);
							break;

						case ToolMode.BuildBlock:
							if (m_ghostBlock != null)
							{

								Vector3 worldPosTemp = worldTouchPosition;
								if (UpdateGhostBlock(ref worldPosTemp, canBuildAtPos))
								{
									m_buildWorldPosition = worldPosTemp;
									m_buildWorldPositionValid = true;
								}
								else
								{
									m_buildWorldPositionValid = false;
								}
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Works like the snapping in UpdateGhostBlock, but the range is SnapTapFactor times the
		/// ghost width, and the snap is refused when the shifted point lands on a block. With ghost
		/// width 1 and factor 0.5, blocks within 0.5 can attract. worldPos comes back unchanged
		/// when nothing is in range.
		/// </summary>
		Vector3 CheckTapSnap(Vector3 worldPos)
		{
			float tapDist = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().SnapTapFactor;
			float snapDist = m_ghostBlockSize.x * tapDist;
			int layerMask = Physics2D.GetLayerCollisionMask(m_ghostBlock.layer);
			Vector3 blockSize = m_ghostBlockSize + new Vector3(snapDist, snapDist, snapDist);

			float absoluteSnapDistance = snapDist;
			float snapDistance = snapDist;

			string state = "No Snap";
			// A box cast straight down from the ghost's collider centre finds the block it would
			// rest on. That block is always considered, whatever its angle.
			RaycastHit2D localBlock = Physics2D.BoxCast(worldPos + m_ghostBlockPivot, blockSize, 0, new Vector2(0, -1), 100000, layerMask);
			BaseBlock localBlockScript = BaseBlock.GetBlockFromRigidBody2D(localBlock.rigidbody);
			if (localBlockScript != null)
			{
				Bounds localBlockBounds = localBlockScript.GetBounds();
				if (CheckSnapDistanceWith(worldPos, m_ghostBlockSize, localBlockBounds, ref snapDistance, ref absoluteSnapDistance))
				{
					state = "Snapping to block that is behind" + localBlockScript.gameObject.name;
				}
			}
			Collider2D[] candidates = Physics2D.OverlapBoxAll(worldPos, blockSize, 0, layerMask);
			if (candidates.Length > 0)
			{

				foreach (Collider2D track in candidates)
				{
					BaseBlock block = BaseBlock.GetBlockFromCollider2D(track);
					if (block != null)
					{
						float blockAngle = block.GetAngle();
						// Blocks tilted beyond ±1 in GetAngle's units are skipped, so snapping
						// only aligns with level blocks.
						if (blockAngle < -1 || blockAngle > 1f)
							continue;

						Bounds blockBounds = block.GetBounds();
						if (CheckSnapDistanceWith(worldPos, m_ghostBlockSize, blockBounds, ref snapDistance, ref absoluteSnapDistance))
						{
							state = "Snapping to near block " + block.gameObject.name;
						}
					}
				}
			}
			// A snap exists only when some distance beat the starting range.
			if (absoluteSnapDistance < snapDist)
			{
				int pointOverlapCount = Physics2D.OverlapPointNonAlloc(new Vector2(worldPos.x - snapDistance, worldPos.y), results, m_blocksLayerMask.value);
				if (pointOverlapCount == 0)
				{
					worldPos.x -= snapDistance;
					Debug.Log("Tap Snap! - " + worldPos + state);
				}
				else
				{
					Debug.Log("invalid snap!");
				}
			}

			return worldPos;
		}

		/// <summary>
		/// Drill state: the target block and the looping drill sound belong to this class until
		/// StopDestroyBlock.
		/// </summary>
		private bool m_destroyingBlock;
		private BaseBlock m_blockToDestroy = null;

		AudioSource m_destroyingSound = null;

		/// <summary>
		/// Needs an erasable block under the touch; it starts the camera shake and a looping drill
		/// sound.
		/// </summary>
		void StartDestroyBlock(BaseBlock tappedBlock)
		{
			if (tappedBlock == null)
			{
				return;
			}

			Debug.Log("StartDestroyBlock " + tappedBlock.GetType().Name);

			if (!tappedBlock.m_isErasable)
			{
				return;
			}

			m_destroyingBlock = true;

			MonoSingleton<CameraController>.Instance.DrillBlockShake();
			m_destroyingSound = MonoSingleton<AudioManager>.Instance.PlayClip2d(m_drillingBlockSound, true);

			m_blockToDestroy = tappedBlock;
		}

		/// <summary>
		/// Called each held frame; it does nothing unless a drill was started on press.
		/// </summary>
		void UpdateDestroyBlock(BaseBlock tappedBlock)
		{
			if (!m_destroyingBlock)
			{
				return;
			}

			if (m_blockToDestroy == null)
			{
				StopDestroyBlock();
				return;
			}

			// Sliding off the block, or onto another one, cancels the drill; it does not retarget
			// until a new press.
			if (tappedBlock != m_blockToDestroy)
			{
				StopDestroyBlock();
			}
			else
			{
				if (m_draggingTime >= m_destroyBlockTime)
				{
					StopDestroyBlock();

					// Destroy block
					tappedBlock.DestroyBlock();
				}
				else
				{
					// Change block color
					float normalizedTime = m_draggingTime / m_destroyBlockTime;
					// With m_destroyBlockTime 1 and 0.25 s held, the colour is 0.25 red + 0.75
					// white = (1, 0.75, 0.75, 1).
					m_blockToDestroy.SetColor(Color.red * normalizedTime + Color.white * (1 - normalizedTime));
				}
			}
		}

		/// <summary>
		/// Returns at once when no drill is running. It restores the block colour and destroys the
		/// game object of the looping sound.
		/// </summary>
		void StopDestroyBlock()
		{
			if (!m_destroyingBlock)
			{
				return;
			}

			m_destroyingBlock = false;
			MonoSingleton<CameraController>.Instance.StopDrillJitter();

			if (m_blockToDestroy != null)
			{
				m_blockToDestroy.RestoreColor();
				m_blockToDestroy = null;
			}

			if (m_destroyingSound != null)
			{
				Destroy(m_destroyingSound.gameObject);
				m_destroyingSound = null;
			}
		}

		/// <summary>
		/// Uses the type and level chosen in SelectTool, a fresh id from MainLoop and identity
		/// rotation.
		/// </summary>
		void RunToolBuildBlock(Vector3 worldPosition)
		{
			BaseBlock.CreateBlock(m_blockToBuildType, worldPosition, Quaternion.identity, m_blockToBuildLevel, m_mainLoop.GetNewBlockID());
		}

		/// <summary>
		/// m_ghostBlock is the snapped preview. m_ghostBlockTetris is a darker copy dropped to
		/// where the block would land. The denied marker and the optional area indicator are
		/// parented to m_ghostBlock. m_ghostBlockPivot is the offset from the placement point to
		/// the first collider's centre, and m_ghostBlockSize is that collider's size.
		/// </summary>
		GameObject m_ghostBlock = null;
		GameObject m_ghostBlockDenied = null;
		GameObject m_ghostBlockArea = null;
		GameObject m_ghostBlockTetris = null;
		SpriteRenderer[] m_ghostBlockSprites = null;
		Color m_ghostColorOk = new Color(1.0f, 1.0f, 1.0f, 0.8f);
		Color m_ghostColorDenied = new Color(1.0f, 0.7f, 0.7f, 0.8f);
		Color m_ghostColorTetris = new Color(0.3f, 0.3f, 0.3f, 0.5f);
		Vector3 m_ghostBlockPivot = Vector3.zero;
		Vector3 m_ghostBlockSize = Vector3.zero;

		/// <summary>
		/// Skips objects that are already gone and clears every reference, so m_ghostBlock == null
		/// reliably means there is no ghost.
		/// </summary>
		void DestroyGhostBlock()
		{
			if (m_ghostBlockDenied != null)
			{
				Destroy(m_ghostBlockDenied);
				m_ghostBlockDenied = null;
			}
			if (m_ghostBlockArea != null)
			{
				Destroy(m_ghostBlockArea);
				m_ghostBlockArea = null;
			}
			if (m_ghostBlock != null)
			{
				Destroy(m_ghostBlock);
				m_ghostBlock = null;
			}
			if (m_ghostBlockTetris != null)
			{
				Destroy(m_ghostBlockTetris);
				m_ghostBlockTetris = null;
			}
		}

		/// <summary>
		/// Offers this candidate's snap shifts against the best found so far. The ref values carry
		/// the smallest |d| across calls, and the function returns true if this candidate improved
		/// it.
		/// </summary>
		static bool CheckSnapDistanceWith(Vector3 myPos, Vector3 mySize, Bounds candidateBounds, ref float ioSnapDistance, ref float ioAbsoluteSnapDistance)
		{
			// Each entry is my edge minus a target edge, so worldPos.x -= d moves that edge onto
			// it. [0] puts my right edge 0.009 left of the candidate, [1] my left edge 0.009 right
			// of it, and [2] and [3] align right with right and left with left.
			float[] distances = new float[4];
			float extraGap = 0.009f;
			//higher left		
			distances[0] = (myPos.x + mySize.x * 0.5f) - (candidateBounds.center.x - candidateBounds.extents.x - extraGap);
			//lower right
			distances[1] = (myPos.x - mySize.x * 0.5f) - (candidateBounds.center.x + candidateBounds.extents.x  + extraGap);
			//higher right
			distances[2] = (myPos.x + mySize.x * 0.5f) - (candidateBounds.center.x + candidateBounds.extents.x );
			//lower left
			distances[3] = (myPos.x - mySize.x * 0.5f) - (candidateBounds.center.x - candidateBounds.extents.x );

			bool snapped = false;
			// My x 2, width 1, candidate centre 3.5, extents 0.5: d0 = 2.5 - 2.991 = -0.491.
			// Subtracting it moves x to 2.491, leaving a 0.009 gap.
			foreach (float d in distances)
			{
				var myD = System.Math.Abs(d);
				if (myD < ioAbsoluteSnapDistance)
				{
					ioSnapDistance = d;
					ioAbsoluteSnapDistance = myD;
					snapped = true;
				}

			}

			return snapped;
		}

		static bool CheckSnapDistanceWithAndHeight(Vector3 myPos, Vector3 mySize,
						Bounds candidateBounds,
						ref float ioSnapDistance, ref float ioAbsoluteSnapDistance,
						ref float ioSnapYDistance, ref float ioAbsoluteSnapYDistance)
		{
			float[] distances = new float[4];
			float extraGap = 0.01f;

			//higher left		
			distances[0] = (myPos.x + mySize.x * 0.5f) - (candidateBounds.center.x - candidateBounds.extents.x - extraGap);
			//lower right
			distances[1] = (myPos.x - mySize.x * 0.5f) - (candidateBounds.center.x + candidateBounds.extents.x + extraGap);
			//higher right
			distances[2] = (myPos.x + mySize.x * 0.5f) - (candidateBounds.center.x + candidateBounds.extents.x);
			//lower left
			distances[3] = (myPos.x - mySize.x * 0.5f) - (candidateBounds.center.x - candidateBounds.extents.x);

			bool snapped = false;
			float absMinSnap = ioAbsoluteSnapDistance;
			float snapDistance = ioSnapDistance;
			for (int I = distances.Length - 1; I >= 0; --I)
			{
				var d = distances[I];
				var myD = System.Math.Abs(d);
				if (myD < absMinSnap)
				{
					snapDistance = d;
					absMinSnap = myD;
					snapped = true;

					if (I > 1)
					{
						float heightBetween = (myPos.y - mySize.y * 0.5f) - (candidateBounds.center.y + candidateBounds.extents.y);
						float absHeightBetween = System.Math.Abs(heightBetween);
						if (heightBetween > 0 && heightBetween < ioAbsoluteSnapYDistance)
						{
							ioSnapYDistance = heightBetween;
							ioAbsoluteSnapYDistance = absHeightBetween;
						}
					}
				}

				if (I == 2 && absMinSnap < ioAbsoluteSnapDistance)
				{
					break;
				}
			}
			ioSnapDistance = snapDistance;
			ioAbsoluteSnapDistance = absMinSnap;

			return snapped;
		}

		/// <summary>
		/// Moves the ghost to the snapped position and colours it, and returns whether building
		/// there is allowed; the caller stores the snapped worldPos as the build position only when
		/// true.
		/// </summary>
		bool UpdateGhostBlock(ref Vector3 worldPos, bool canBuildAtPos)
		{
			float snapDist = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().SnapDistance;
			int layerMask = Physics2D.GetLayerCollisionMask(m_ghostBlockTetris.layer);
			Vector3 blockSize = m_ghostBlockSize + new Vector3(snapDist, snapDist, snapDist);

			float absoluteSnapDistance = snapDist; // A distance to cull
			float snapDistance = snapDist; // The actual distance

			// The block below is used for snapping only when the raw position is free.
			if (canBuildAtPos)
			{
				RaycastHit2D localBlock = Physics2D.BoxCast(worldPos + m_ghostBlockPivot, blockSize, 0, new Vector2(0, -1), 100000, layerMask);
				BaseBlock localBlockScript = BaseBlock.GetBlockFromRigidBody2D(localBlock.rigidbody);
				if (localBlockScript != null)
				{
					Bounds localBlockBounds = localBlockScript.GetBounds();
					CheckSnapDistanceWith(worldPos, m_ghostBlockSize, localBlockBounds, ref snapDistance, ref absoluteSnapDistance);
				}
			}

			Collider2D[] candidates = Physics2D.OverlapBoxAll(worldPos, blockSize, 0, layerMask);

			if (candidates.Length > 0)
			{
				foreach (Collider2D track in candidates)
				{
					BaseBlock block = BaseBlock.GetBlockFromCollider2D(track);
					if (block != null)
					{
						float blockAngle = block.GetAngle();
						if (blockAngle < -1 || blockAngle > 1f)
							continue;

						Bounds blockBounds = block.GetBounds();
						CheckSnapDistanceWith(worldPos, m_ghostBlockSize, blockBounds, ref snapDistance, ref absoluteSnapDistance);
					}
				}
			}
			if (absoluteSnapDistance < snapDist)
			{
				// A snap that puts the point inside a block still moves the ghost, but it marks
				// the spot denied.
				int pointOverlapCount = Physics2D.OverlapPointNonAlloc(new Vector2(worldPos.x - snapDistance, worldPos.y), results, m_blocksLayerMask.value);
				if (pointOverlapCount != 0)
				{
					canBuildAtPos = false;
				}
				worldPos.x -= snapDistance;
			}

			m_ghostBlock.transform.position = worldPos;
			m_ghostBlockDenied.SetActive(!canBuildAtPos);
			Color c = canBuildAtPos ? m_ghostColorOk : m_ghostColorDenied;
			// Alpha is fixed at 0.7 whichever colour is chosen.
			c.a = 0.7f;
			foreach (SpriteRenderer sprite in m_ghostBlockSprites)
			{
				sprite.color = c;
			}
			if (canBuildAtPos)
			{
				m_ghostBlockTetris.SetActive(true);

				// The tetris copy is placed by casting the ghost's box straight down; the hit
				// centroid minus the pivot is the landing spot, and the area indicator moves there
				// too.
				int tetrisLayerMask = Physics2D.GetLayerCollisionMask(m_ghostBlockTetris.layer);
				RaycastHit2D tetrisPosition = Physics2D.BoxCast(worldPos + m_ghostBlockPivot, m_ghostBlockSize, 0, new Vector2(0, -1), 100000, tetrisLayerMask);

				Vector3 tempVector = new Vector3(tetrisPosition.centroid.x, tetrisPosition.centroid.y, 0) - m_ghostBlockPivot;

				m_ghostBlockTetris.transform.position = tempVector;
				if (m_ghostBlockArea)
				{
					m_ghostBlockArea.transform.position = tempVector;
					m_ghostBlockArea.SetActive(true);
				}
			}
			else
			{
				m_ghostBlockTetris.SetActive(false);
				if (m_ghostBlockArea)
				{
					m_ghostBlockArea.SetActive(false);
				}
			}

            return canBuildAtPos;
        }

		/// <summary>
		/// Instantiates a copy of the prefab and collects its block script, colliders, joints,
		/// rigidbodies and particle systems into componentsToRemove for the caller to destroy;
		/// m_isDummy is set on the script first.
		/// </summary>
		GameObject InstantiateGhostBlock(GameObject prefab, Vector3 pos, ArrayList componentsToRemove,
			out BaseBlock blockScript, out Collider2D[] colliders, out SpriteRenderer[] sprites)
		{
			GameObject ghostBlock = GameObject.Instantiate(prefab, pos, Quaternion.identity);
			blockScript = ghostBlock.GetComponent<BaseBlock>();
			colliders = ghostBlock.GetComponentsInChildren<Collider2D>();
			sprites = ghostBlock.GetComponentsInChildren<SpriteRenderer>();

			componentsToRemove.Add(blockScript);
			componentsToRemove.AddRange(colliders);
			componentsToRemove.AddRange(ghostBlock.GetComponentsInChildren<Joint2D>());
			componentsToRemove.AddRange(ghostBlock.GetComponentsInChildren<Rigidbody2D>());
			componentsToRemove.AddRange(ghostBlock.GetComponentsInChildren<ParticleSystem>());

			if (blockScript != null)
			{
				blockScript.m_isDummy = true;
			}

			return ghostBlock;
		}

		/// <summary>
		/// Prefers the level config's override prefab for the chosen type and level, falling back
		/// to the regular prefab.
		/// </summary>
		bool CreateGhostBlock(ref Vector3 worldPos)
		{
			ArrayList componentsToRemove = new ArrayList();
			Collider2D[] colliders;
			BaseBlock blockScript;
			SpriteRenderer[] tetrisSprites;

			GameObject prefab = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup().GetOverridedBlock(m_blockToBuildType, m_blockToBuildLevel);

			if (prefab == null)
			{
				prefab = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup().GetBlockPrefab(m_blockToBuildType, m_blockToBuildLevel);
			}

			m_ghostBlock = InstantiateGhostBlock(prefab, worldPos, componentsToRemove, out blockScript,
												out colliders, out m_ghostBlockSprites);

			// Pivot and size come only from the first collider found; with no collider, snapping
			// works with zero size.
			if (colliders.Length > 0)
			{
				Bounds extents = colliders[0].bounds;
				m_ghostBlockPivot = extents.center - worldPos;
				m_ghostBlockSize = extents.size;
			}
			else
			{
				m_ghostBlockPivot = Vector3.zero;
				m_ghostBlockSize = Vector3.zero;
			}

			if (blockScript != null)
			{
				float ghostAreaSize = blockScript.m_ghostBlockAreaSize;
				if (ghostAreaSize > 0)
				{
					m_ghostBlockArea = GameObject.Instantiate(m_buildAreaPrefab, worldPos + m_ghostBlockPivot, Quaternion.identity);
					m_ghostBlockArea.transform.parent = m_ghostBlock.transform;
					m_ghostBlockArea.transform.localScale = new Vector3(ghostAreaSize, ghostAreaSize, ghostAreaSize);
				}
			}

			m_ghostBlockDenied = GameObject.Instantiate(m_buildDeniedPrefab, worldPos + m_ghostBlockPivot, Quaternion.identity);
			m_ghostBlockDenied.transform.parent = m_ghostBlock.transform;
			m_ghostBlockDenied.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);

			// Create ghost block for tetris check
			m_ghostBlockTetris = InstantiateGhostBlock(prefab, worldPos, componentsToRemove, out blockScript,
												out colliders, out tetrisSprites);

			foreach (SpriteRenderer sprite in tetrisSprites)
			{
				sprite.color = m_ghostColorTetris;
				// A darker, half-transparent copy drawn one sorting step behind the preview.
				sprite.sortingOrder--;
			}

			// One list strips both copies after both exist; Destroy defers the removal to the end
			// of the frame.
			foreach (var dude in componentsToRemove)
			{
				Destroy(dude as Component);
			}

			// The first placement is treated as free; the result tells the caller whether the
			// snapped spot is valid.
			return UpdateGhostBlock(ref worldPos, true);
		}

		/// <summary>
		/// Activates every tool button under the toolbar, inactive ones included.
		/// </summary>
		public void ActivateCostumeButtons()
		{
			var buildButtons = m_buildButtonsToolbar.GetComponentsInChildren<HudToolButton>(true);
			foreach(var buildButton in buildButtons)
			{
				Debug.Log("Activate:" + buildButton.gameObject.name);
				buildButton.gameObject.SetActive(true);
			}
		}

	}
}
