/*
 * Power-up that lets the player grab a block with a chopper claw and drag it. On start, the
 * chopper drops in from above the button. Each frame, the touch position plus a DPI-scaled offset
 * sets the chopper's target. Holding the claw over the same block for more than 1 s makes the
 * block kinematic, and it then follows the finger until release ends the effect. On end, the
 * chopper flies off screen in HideChopper, which counts as inactive, so UpdateDeactivated keeps
 * moving it and fades its sound.
 */
using UnityEngine;
using Balancity;
using UnityEngine.UI;
using I2.Loc;

namespace Balancity
{
	public class PwrpMove : Powerup
	{
		[Header ("Pwrp Move Options")]
		public GameObject m_cursor;
		public GameObject m_cursorClawRef;
		public AudioSource m_soundChopperRef;
		public AudioSource m_soundMovingRef;
		public AudioSource m_soundOpenHook;
		public float m_chopperSpeed = 20f;
		public float m_selectionTime = 0.5f;

		private enum EState
		{
			NotActive,
			WaitingForSelect,
			SelectingPiece,
			MovingPiece,
			HideChopper,
		}
		/// <summary>
		/// HideChopper counts as inactive, so the base class sends updates to UpdateDeactivated
		/// while the chopper leaves.
		/// </summary>
		private EState m_state;
		private GameInput m_input;
		private Vector3 m_adjustedCursorRelPos;
		private Vector3 m_cursorCurrentPos;
		private Vector3 m_cursorDesiredPos;
		private float m_selectedTimer;
		/// <summary>
		/// Touches are ignored for 0.25 s after start so the button tap does not pick a block.
		/// </summary>
		private float m_blockInputTimer;
		/// <summary>
		/// Chopper volume during fade-out, falling from 1 to 0 over one second.
		/// </summary>
		private float m_soundFadeOut = 1f;
		private BaseBlock m_selectedBlock;
		private Vector3 m_relPos;
		/// <summary>
		/// Only the first overlap found is checked for a block.
		/// </summary>
		private Collider2D[] m_colliderResults = new Collider2D[5];
		/// <summary>
		/// Offset of the claw from the finger at 240 dpi, scaled per device on start.
		/// </summary>
		public Vector3 m_cursorRelPos;

		public override bool IsPowerupActive ()
		{
			return m_state != EState.NotActive && m_state != EState.HideChopper;
		}

		protected override bool IsEnabled ()
		{
			// With no blocks the icon is dimmed and clicks do nothing.
			return MonoSingleton<MainLoop>.Instance.BlocksCount > 0;
		}

		protected override void OnStartPowerup ()
		{
			// Get input coordinates:
			m_input = MonoSingleton<GameInput>.Instance;
			MonoSingleton<HudBuildButtons>.Instance.BlockTools = true;
			m_selectedBlock = null;
			m_selectedTimer = 0f;
			m_blockInputTimer = 0.25f;
			m_soundChopperRef.volume = 1f;

			float dpi = Screen.dpi;
			// A reported dpi of 0 counts as 240; at 480 dpi the factor is 2 and the offset
			// doubles.
			if (dpi <= 0) {
				dpi = 240;
			}
			float factor = dpi / 240;
			m_adjustedCursorRelPos = m_cursorRelPos * factor;

			// Block input
			MonoSingleton<MainLoop>.Instance.LockStateSave ();
			// Show cursor (screen relative):
			var ts = m_input.GetTouchState (0);
			var uiPos = ts.UIPos;
			var moveX = uiPos;
			var moveUp = uiPos;
			moveX.x -= 0.4f;
			moveUp.x += 0.2f;

			// Start animation.
			if (m_state != EState.HideChopper) {
				m_cursorCurrentPos = transform.position + new Vector3 (0, 100 * Screen.height / 600f, 0);
			}
			m_cursorDesiredPos = transform.position + new Vector3 (0, -100 * Screen.height / 600f, 0);
			m_cursor.SetActive (true);
			m_cursor.transform.position = m_cursorCurrentPos;
			SetClawState ("Open");
			m_state = EState.WaitingForSelect;
			Advisor a = MonoSingleton<Advisor>.Instance;
			a.ShowText (LocalizationManager.GetTermTranslation ("pu_move_inst1"));
		}

		private void UpdateCursor (float dt)
		{
			if (m_cursor) {
				var d = m_cursorDesiredPos - m_cursorCurrentPos;
				var mag = d.magnitude;
				// Moves at m_chopperSpeed per second and snaps onto the target on the last step;
				// arriving during HideChopper hides the cursor and sets NotActive.
				if (mag > dt * m_chopperSpeed) {
					m_cursorCurrentPos += d.normalized * m_chopperSpeed * dt;
				} else {
					m_cursorCurrentPos = m_cursorDesiredPos;
					if (m_state == EState.HideChopper) {
						m_cursor.SetActive (false);
						m_state = EState.NotActive;
					}
				}
				m_cursor.transform.position = m_cursorCurrentPos;
			}
		}
		public override void EndOfGameSession ()
		{
			Stop ();
			m_cursor = null;
		}

		protected override bool OnEndPowerup ()
		{
			// Stopping while still waiting for a selection is not counted as done, so no use is
			// consumed.
			bool done = m_state != EState.WaitingForSelect;

			if (MonoSingleton<Advisor>.Instance != null) {
				MonoSingleton<Advisor>.Instance.DismissPanel ();
			}
			m_soundMovingRef.Stop ();
			// Only a block being moved was made kinematic, so only it gets physics back.
			if (m_state == EState.MovingPiece && m_selectedBlock) {
				Rigidbody2D rigidBody = m_selectedBlock.gameObject.GetComponent<Rigidbody2D> ();
				rigidBody.isKinematic = false;
			}
			if (m_selectedBlock) {
				m_selectedBlock.RestoreColor ();
			}
			m_selectedBlock = null;
			MonoSingleton<HudBuildButtons>.Instance.BlockTools = false;

			m_state = EState.HideChopper;
			// The exit target is above the top edge, shifted right by a fifth of the screen width.
			m_cursorDesiredPos.y = Screen.height * 1.2f;
			m_cursorDesiredPos.x += Screen.width * 0.2f;

			MonoSingleton<MainLoop>.Instance.UnlockStateSave ();

			SetClawState ("Open");

			m_soundFadeOut = 1f;
			return done;

		}

		protected override void UpdateDeactivated (float dt)
		{
			UpdateCursor (dt);
			m_soundFadeOut -= dt;
			if (m_soundFadeOut < 0) {
				m_soundFadeOut = 0;
			}
			if (m_soundChopperRef != null) {
				m_soundChopperRef.volume = m_soundFadeOut;
			}
		}

		private void SetClawState (string state)
		{
			Animator a = m_cursorClawRef.GetComponent<Animator> ();
			a.Play (state);
		}

		public override bool OnUpdatePowerup (float dt)
		{
			var ts = m_input.GetTouchState (0);
			var uiPos = ts.UIPos;
			m_blockInputTimer -= dt;

			Vector3 pos = new Vector3 (uiPos.x, uiPos.y, 0);
			pos += m_adjustedCursorRelPos;
			var worldPosCur = Camera.main.ScreenToWorldPoint (pos);

			// Drag cursor
			if (ts.Pressed && m_blockInputTimer <= 0) {
				// Only the target follows the finger; picking uses the claw's current position, so
				// blocks are grabbed under the claw.
				m_cursorDesiredPos = pos;	// Set the cursor position, but not m_cursorCurrentPos.
				worldPosCur = Camera.main.ScreenToWorldPoint (m_cursorCurrentPos);
			}
			UpdateCursor (dt);

			switch (m_state) {
			case EState.WaitingForSelect:
				if (ts.Pressed && m_blockInputTimer <= 0) {
					Vector2 rayPos = new Vector2 (worldPosCur.x, worldPosCur.y);
					int cast = Physics2D.OverlapPointNonAlloc (rayPos, m_colliderResults);
					m_cursor.SetActive (true);
					if (cast > 0) {
						BaseBlock b = m_colliderResults [0].GetComponent<BaseBlock> ();
						if (b != null) {
							if (b == m_selectedBlock) {
								Debug.Log ("Selecting block" + m_selectedTimer);
								// The claw closes on the first frame of holding over the chosen
								// block.
								if (m_selectedTimer < 0.001f) {
									SetClawState ("Close");
								}
								m_selectedTimer += dt;
								// The block tints from white to green; at 0.5 s, col is 0.5,
								// giving (0.5, 1, 0.5).
								float col = 1f - System.Math.Min (m_selectedTimer, 1f);
								m_selectedBlock.SetColor (new Color (col, 1, col, 1));
								if (m_selectedTimer > 1f) {
									Debug.Log ("Bloc Selected!");
									m_state = EState.MovingPiece;
									// Keeps the block's offset from the claw so it does not jump
									// when dragging starts.
									m_relPos = m_selectedBlock.transform.position - new Vector3 (worldPosCur.x, worldPosCur.y, 0);
									m_relPos.z = 0;
									Rigidbody2D rigidBody = b.gameObject.GetComponent<Rigidbody2D> ();
									rigidBody.isKinematic = true;

									m_selectedBlock.RestoreColor ();
									m_soundMovingRef.Play ();

									Advisor a = MonoSingleton<Advisor>.Instance;
									a.ChangeText (LocalizationManager.GetTermTranslation ("pu_move_inst3"));
								}

							} else {
								// A different block restarts the hold timer; its selection begins
								// on the next frame.
								if (m_selectedBlock) {
									m_selectedBlock.RestoreColor ();
								}
								m_selectedTimer = 0f;
								m_selectedBlock = b;
								m_soundOpenHook.Play ();
								SetClawState ("Open");

								Advisor a = MonoSingleton<Advisor>.Instance;
								a.ChangeText (LocalizationManager.GetTermTranslation ("pu_move_inst2"));
							}
						}
					} else {
						// No block in this position.
						if (m_selectedBlock) {
							m_selectedBlock.RestoreColor ();
							SetClawState ("Open");
						}
						m_selectedTimer = 0;
						m_selectedBlock = null;
					}
				}
				break;
			case EState.MovingPiece:
				if (ts.Pressed) {
					// Reported every frame the block is held.
					MonoSingleton<ResidentialManager>.Instance.SetPUSelectedBlock (m_selectedBlock);
					m_selectedBlock.transform.position = new Vector3 (worldPosCur.x, worldPosCur.y, m_selectedBlock.transform.position.z) + m_relPos;
				} else {
					m_soundMovingRef.Stop ();
					// Releasing the touch ends the effect through EndPowerup.
					return false;
				}
				break;
			}
			return true;
		}

		public override EPowerupType GetPowerupType ()
		{
			return Balancity.Powerup.EPowerupType.Move;
		}
	}
}
