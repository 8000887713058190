/*
 * Builds a child filled Image at Start that copies this object's rect, begins at half fill, and is
 * later driven by UpdateValue and UpdateColor. Start has to run before either update method, since
 * they use the created image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
public class ProgressBar : MonoBehaviour
{
	public Sprite m_fillSprite = null;
	public Image.FillMethod m_filleMethod;
	public Color m_fillSpriteColor = Color.white;
	private Image m_fillImage = null;

	// Use this for initialization
	public void Start ()
    {
		GameObject fillGo = new GameObject("FillBar");
		fillGo.transform.parent = transform;
		m_fillImage = fillGo.AddComponent<Image>();
		var fillRect = fillGo.GetComponent<RectTransform>();
		var parentRect = GetComponent<RectTransform>();

		fillRect.anchoredPosition = parentRect.anchoredPosition;
		fillRect.anchorMin = parentRect.anchorMin;
		fillRect.anchorMax = parentRect.anchorMax;

		fillRect.sizeDelta = parentRect.sizeDelta;

		fillRect.position = parentRect.position;
		fillRect.localScale = Vector3.one;

		m_fillImage.sprite = m_fillSprite;
		m_fillImage.type = Image.Type.Filled;


		m_fillImage.fillMethod = m_filleMethod;
		m_fillImage.fillAmount = 0.5f;
		// The origin comes from the vertical enum whatever fill method is configured.
		m_fillImage.fillOrigin = (int)Image.OriginVertical.Bottom;

		m_fillImage.color = m_fillSpriteColor;
    }

    public void UpdateValue(float value)
    {
		// Sets the image's fill amount, the fraction of the bar that is drawn.
		m_fillImage.fillAmount = value;
    }

    public void UpdateColor(Color color)
    {
		m_fillImage.color = color;
    }
}
}
