/*
 * Places one friend's profile picture at the screen height that matches their score. InitMarker
 * starts a two-step lookup, from the game user id to a Facebook id and then to a picture.
 * UpdateMarker keeps the object hidden until that sprite arrives.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class FriendHeightMarker : MonoBehaviour
    {
        [SerializeField] Image m_picture;

        FriendScoreInfo m_info;
        Canvas m_canvas;

        bool m_pictureReady = false;

        RectTransform m_rectTransform;

        public void InitMarker(FriendScoreInfo info, Canvas canvas)
        {
            m_info = info;
            m_canvas = canvas;
            m_rectTransform = GetComponent<RectTransform>();

            Services.OnlineServices.GetFacebookIdFromUserId(m_info.m_playerId, delegate (string facebookId) {
                // A null Facebook id or a failed picture request leaves m_pictureReady false, so
                // the marker stays hidden.
                if (facebookId != null)
                {
                    FacebookConnection.GetProfilePicture(facebookId, delegate (Sprite sprite)
                    {
                        if (sprite != null && m_picture != null)
                        {
                            m_picture.sprite = sprite;
                            m_pictureReady = true;
                        }
                    });
                }
            });
        }

        public void UpdateMarker()
        {
            if (!m_pictureReady)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            float worldY = MainLoop.GameHeightToWorldPos(m_info.m_playerScore);
            var screenPos = Camera.main.WorldToScreenPoint(new Vector3(0, worldY, 0));
            // Dividing by scaleFactor converts screen pixels into canvas units; for example, a
            // screen y of 800 on a canvas scaled by 2 gives an anchored y of 400.
            m_rectTransform.anchoredPosition = new Vector2(0, screenPos.y / m_canvas.scaleFactor);
        }
    }
}
