/*
 * Provides scene-level services for a scenario: it creates the HUD on awake, unlocks height
 * achievements, places and tints the max-height bar, and produces screenshots of the city.
 * GetScreenshotRect frames a shot, and TakeScreenshot then starts a coroutine. That coroutine
 * shows an overlay with population and max height, renders a dedicated camera into a temporary
 * render texture, copies the pixels into the caller's texture and can also save a JPG.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;

namespace Balancity
{
	public class ScenarioBasics : MonoSingleton<ScenarioBasics>
	{
		[SerializeField] private GameObject m_hudPrefab = null;
		[SerializeField] private GameObject m_cheatsManagerPrefab = null;
		[SerializeField] private GameObject m_blockExplosionFX = null;
		public GameObject GetBlockExplosionFX() { return m_blockExplosionFX; }

		[Header("Share Picture")]
		[SerializeField] private Camera m_screenshotCamera = null;
		[SerializeField] private GameObject m_sharePicturePanelPrefab = null;
		[SerializeField] private GameObject m_screenshotUI = null;
		[SerializeField] private TextMesh m_screenshotHeightText = null;
		[SerializeField] private TextMesh m_screenshotPopulationText = null;
		[SerializeField] private float m_screenshotMargin = 5.0f;

		[Header("Height Elements")]
		[SerializeField] private GameObject m_heightLimit = null;
		[SerializeField] private GameObject m_heightMaxBar = null;
		[SerializeField] private SpriteRenderer[] m_heightMaxBarSprites = null;
		public AnimationCurve m_maxHeightAnimScale;
		public GameObject GetHeightLimit() { return m_heightLimit; }
		public GameObject GetHeightMaxBar() { return m_heightMaxBar; }
		public float m_maxHeightSpeed = 5.0f;
		public float m_maxHeightReachStepDuration = 3.0f;

		[Header("Height Achievements")]
		[SerializeField] private HeightAchievementInfo[] m_heightAchievements = null;
		public int m_heightPerCredit = 10;
		[System.Serializable]
		public class HeightAchievementInfo
		{
			public int m_height;
			public Achievement m_achievement;
		}

		/// <summary>
		/// Instantiates the HUD prefab once, when this singleton awakes.
		/// </summary>
		protected override void SingletonAwake()
		{
			GameObject.Instantiate(m_hudPrefab);
		}

		public void CheckHeightAchievements(int height)
		{
			// Every achievement whose height is at or below the given height is unlocked on each
			// call, including ones unlocked earlier.
			foreach (HeightAchievementInfo info in m_heightAchievements)
			{
				if (height >= info.m_height)
				{
					ProgressionManager.Instance.UnlockAchievement(info.m_achievement);
				}
			}
		}

		public void UpdateHeightMaxBar(Vector3 pos, Vector3 scale, Color color)
		{
			Transform t = m_heightMaxBar.transform;
			t.position = pos;
			t.localScale = scale;
			// Every sprite of the bar gets the same color.
			foreach(SpriteRenderer sprite in m_heightMaxBarSprites)
			{
				sprite.color = color;
			}
		}

		public void SharePicture()
		{
			BaseMenuManager bmm = MonoSingleton<BaseMenuManager>.Instance;
			bmm.OpenPanelPrefab(m_sharePicturePanelPrefab);
		}

		public Rect GetScreenshotRect()
		{
			Bounds b = MainLoop.Instance.GetPlatformsBounds();
			// The bottom is the platforms' bottom minus the margin, but never below the x
			// component of the camera's vertical limits.
			float minY = Mathf.Max(CameraController.Instance.GetVerticalLimits().x, b.min.y - m_screenshotMargin);
			float minX = b.min.x - m_screenshotMargin;
			float maxX = b.max.x + m_screenshotMargin;
			float maxY = Mathf.Max(MainLoop.GameHeightToWorldPos(MainLoop.Instance.MaxHeight), b.max.y);
			// find max Y with no blocks
			Collider2D[] colliders = new Collider2D[1];
			// Climbs one world unit at a time until a strip ten units tall across the full width
			// holds no 2D collider, so the top clears the tallest blocks.
			while (true)
			{
				if (Physics2D.OverlapAreaNonAlloc(new Vector2(minX, maxY), new Vector2(maxX, maxY + 10), colliders) == 0)
					break;
				++maxY;
			}
			maxY += m_screenshotMargin;
			float w = maxX - minX;
			float h = maxY - minY;
			return new Rect(minX, minY, w, h);
		}

		public void TakeScreenshot(Texture2D texture, Rect rect, string filePathJPG = null)
		{
			// The texture is filled after the coroutine's first yield, a frame later, and not by
			// the time this returns.
			StartCoroutine(TakePictureCoroutine(texture, rect, filePathJPG));
		}

		private void ShowScreenshotUI(Rect rect)
		{
			m_screenshotUI.SetActive(true);
			m_screenshotUI.transform.position = new Vector3(rect.min.x, rect.min.y, 0);
			// Uses a uniform scale from the rect width, so the overlay keeps its proportions
			// whatever the rect's height.
			m_screenshotUI.transform.localScale = new Vector3(rect.width, rect.width, 1);
			m_screenshotHeightText.transform.position = new Vector3(m_screenshotHeightText.transform.position.x, MainLoop.GameHeightToWorldPos(MainLoop.Instance.MaxHeight), 0);
			string text = I2.Loc.LocalizationManager.GetTermTranslation("Hud/Population");
			// The localized terms carry placeholders that are replaced with the live population
			// and max height.
			m_screenshotPopulationText.text = text.Replace("[POPU]", ResidentialManager.Instance.TotalPopulationReal.ToString());
			text = I2.Loc.LocalizationManager.GetTermTranslation("MaxHeight");
			m_screenshotHeightText.text = text.Replace("[MAXHEIGHT]", MainLoop.Instance.MaxHeight.ToString());
		}
		private void HideScreenshotUI()
		{
			m_screenshotUI.SetActive(false);
		}

		private IEnumerator TakePictureCoroutine(Texture2D texture, Rect rect, string filePathJPG = null)
		{
			ShowScreenshotUI(rect);
			// Waits one frame so the overlay is in place before the render.
			yield return null;
			UpdateHeightMaxBar(m_heightMaxBar.transform.position, m_heightMaxBar.transform.localScale, Color.white);
			RenderTexture rt = new RenderTexture(texture.width, texture.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
			rt.useMipMap = false;
			RenderTexture.active = rt;
			m_screenshotCamera.targetTexture = rt;
			m_screenshotCamera.transform.rotation = Camera.main.transform.rotation;
			m_screenshotCamera.transform.position = new Vector3(rect.center.x, rect.center.y, Camera.main.transform.position.z);
			m_screenshotCamera.aspect = (float)texture.width / (float)texture.height;
			// The orthographic size is half the rect height, so the full height fits and the
			// visible width follows the texture's aspect, not the rect width.
			m_screenshotCamera.orthographicSize = rect.height * 0.5f;
			m_screenshotCamera.Render();
			// ReadPixels copies from RenderTexture.active, which is the render texture set above.
			texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0, false);
			texture.Apply(false);
			// Targets are cleared before the UI is hidden so the main camera renders to the screen
			// again, and the render texture is destroyed once it is no longer a target.
			m_screenshotCamera.targetTexture = null;
			RenderTexture.active = null;
			Destroy(rt);
			HideScreenshotUI();

			if (!string.IsNullOrEmpty(filePathJPG))
			{
				// Saved at JPG quality 90 only when a path is given; the texture is filled either
				// way.
				byte[] bytes = texture.EncodeToJPG(90);
				File.WriteAllBytes(filePathJPG, bytes);
				Debug.Log("Saved " + filePathJPG);
			}
		}
	}
}
