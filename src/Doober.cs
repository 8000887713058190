/*
 * A floating credit pickup: it grows, rises and then flies to a screen point, then pays out its
 * credits once. Set must be called first to supply the start position, the screen target and the
 * amount. Update moves through three stages in order. It uses unscaled time, so it keeps moving
 * while Time.timeScale is zero. OnDestroy pays the credits if the pickup is removed before it
 * arrives.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
	public class Doober : MonoBehaviour
	{

		/// <summary>
		/// World position where the current leg of the motion starts; overwritten at each stage
		/// change.
		/// </summary>
		private Vector3 m_wStart;
		/// <summary>
		/// Screen-space target, converted to world space every frame of the last stage, so it
		/// follows camera movement.
		/// </summary>
		private Vector3 m_uiEnd;

		/// <summary>
		/// 0 = grow, 1 = float, any other value = fly into the UI.
		/// </summary>
		private int m_stage;

		private float m_startTime;
		public float m_duration	= 1;
		public float m_growDuration	= 1;
		public float m_showDuration	= 1;
		public float m_floatSpeed	= 1;

		public AnimationCurve m_inScaleAnimation;

		public Animation m_animationController;
		public AnimationClip m_OnPickupAnimation;
		
		public Text m_textRef;
		
		private bool m_deliveredPrize = false;
		private int m_credits;

		// Use this for initialization
		private void Start()
		{
			m_startTime = Time.unscaledTime;


			transform.localScale = new Vector3( 0.001f, 0.001f, 0.001f ); 
		}


		// Update is called once per frame
		private void Update()
		{
			if ( m_stage == 0 )
			{
				// Time to grow
				float p = (Time.unscaledTime - m_startTime) / m_growDuration;
				if ( p < 1 )
				{
				Vector3 s = new Vector3( 0.01f, 0.01f, 0.01f ); 
					// Scale goes from 0.01 to 1 along the curve; with Evaluate(p) = 0.5, each axis
					// is 0.505.
					transform.localScale = s + (Vector3.one - s) * m_inScaleAnimation.Evaluate(p);
					Vector3 v = transform.position;
					// Rise speed is scaled by p, so upward motion ramps from rest to m_floatSpeed
					// during the grow.
					v.y += m_floatSpeed * Time.unscaledDeltaTime * p;
					transform.position = v;
				}else
				{
					transform.localScale = Vector3.one;
					// The timer is reset and the start position captured, so the next stage
					// measures from here.
					m_startTime = Time.unscaledTime;
					m_stage = 1;
					m_wStart = this.transform.position;
				}
			}else if ( m_stage == 1 )
			{
				// Time to float up and show
				float p = (Time.unscaledTime - m_startTime) / m_showDuration;
				if ( p < 1 )
				{
					// Float a little above original spot
					Vector3 v = transform.position;
					v.y += m_floatSpeed * Time.unscaledDeltaTime;
					transform.position = v;
				}else
				{
					m_wStart = this.transform.position;
					m_startTime = Time.unscaledTime;
					m_stage = 2;
				}
			}else
			{
				// Time to move into UI
				float p = (Time.unscaledTime - m_startTime) / m_duration;
				if ( p < 1 )
				{
					// Convert our target into a world position
					Camera cam = CameraController.Instance.GetComponent<Camera>();
					// ScreenToWorldPoint takes the z of m_uiEnd as the distance in front of the
					// camera.
					Vector3 posUIWorld = cam.ScreenToWorldPoint( m_uiEnd ); 
					
					// Interpolate position until we get to target
					Vector3 v = m_wStart + (posUIWorld - m_wStart) * p;
                    // Linear path: at p = 0.5 the pickup is halfway between m_wStart and the
                    // converted target.
                    transform.position = v;
				}else
				{
					// This branch runs every frame once p reaches 1; the flag limits the payout to
					// one.
					if ( m_deliveredPrize == false )
					{
						m_deliveredPrize = true;
						
						Balancity.ProgressionManager.Instance.AddCredits(m_credits);

						MainLoop.Instance.AddCredits( m_credits );

						m_animationController.Play(m_OnPickupAnimation.name);
					}
				}
			}
		}	

		public void Set( Vector3 wStart, Vector3 uiEnd, int credits )
		{
			m_startTime = Time.unscaledTime;
			
			m_wStart = wStart;
			m_uiEnd = uiEnd;
			m_stage = 0;

			transform.position = m_wStart;

			m_credits = credits;
			// With credits = 25 the label reads "+25".
			JALVIRIATools.UIChangeUIText( m_textRef, "+" + credits );
		}
		public void TerminateDoober()
		{
			Destroy( this.gameObject );
		}			
		/// <summary>
		/// Pays out if the object is destroyed before arriving; the flag stops a second payout
		/// after normal delivery.
		/// </summary>
		private void OnDestroy()
		{
			// Add just in case we destroyed this instance early
			if ( m_deliveredPrize == false )
			{
				ProgressionManager.Instance.AddCredits(m_credits);
				Balancity.MainLoop.Instance.AddCredits( m_credits );
				m_deliveredPrize = true;
			}
		}
	}
}
