/*
 * Shows a marker on a canvas for each friend's best height. Every m_friendScoresUpdateTime
 * seconds, LateUpdate asks OnlineServices for friend scores; the reply destroys the current
 * markers and stores the new list. A later frame then rebuilds the markers, once online services,
 * a score list and a Facebook session are all present. Markers are removed whenever one of those
 * is missing, and are repositioned every frame they exist.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace Balancity
{
    /// <summary>
    /// One friend's leaderboard entry; FriendHeightMarker turns m_playerScore into a world height.
    /// </summary>
    public class FriendScoreInfo
    {
        public string m_playerName;
        public int m_playerScore;
        public string m_playerId;
    }


    public class FriendHeightManager : MonoSingleton<FriendHeightManager>
    {
        [SerializeField] public float m_friendScoresUpdateTime = 60.0f;

        [SerializeField] public GameObject m_friendMarkerTemplate;
        [SerializeField] public Canvas m_canvas;

        List<FriendScoreInfo> m_scores;
        List<FriendHeightMarker> m_markers;

        /// <summary>
        /// Starting at zero makes the first LateUpdate request scores at once.
        /// </summary>
        float m_nextScoresUpdate = 0.0f;

        void Start()
        {
            if (!LevelConfig.Instance.m_hasLeaderboard)
            {
                Debug.Log("No leaderboards in this level!");
                Destroy(gameObject);
            }
        }

        void LateUpdate()
        {
            // realtimeSinceStartup keeps the interval running even when Time.timeScale is zero.
            if (m_nextScoresUpdate < Time.realtimeSinceStartup)
            {
                Services.OnlineServices.UpdateFriendHeights(delegate (List<FriendScoreInfo> scores){
                    if (m_markers != null)
                    {
                        DestroyMarkers();
                    }

                    m_scores = scores;
                });
                // The next request time is set when the request is sent, so a slow reply does not
                // push back the following request.
                m_nextScoresUpdate = Time.realtimeSinceStartup + m_friendScoresUpdateTime;
            }

            bool shouldDisplayMarkers = Services.OnlineServices.Connected &&
                                        m_scores != null &&
                                        FacebookConnection.IsConnected();
            if (shouldDisplayMarkers && m_markers == null)
            {
                CreateMarkers();
            }
            else if (!shouldDisplayMarkers && m_markers != null)
            {
                DestroyMarkers();
            }

            if (m_markers != null)
            {
                UpdateMarkers();
            }
        }

        void CreateMarkers()
        {
            m_markers = new List<FriendHeightMarker>();
            foreach(FriendScoreInfo score in m_scores)
            {
                string playerId = score.m_playerId;
                // The local player is skipped, and so is any entry whose score is not positive.
                if (playerId == Services.OnlineServices.UserId)
                    continue;

                int playerScore = score.m_playerScore;

                if (playerScore <= 0)
                    continue;
                var heightMarker = Instantiate(m_friendMarkerTemplate, Vector3.zero, Quaternion.identity);
                // Setting parent keeps the world scale by default, so the local scale is reset to
                // 1 afterwards.
                heightMarker.transform.parent = m_canvas.transform;
                heightMarker.transform.localScale = new Vector3(1, 1, 1);
                var markerComp = heightMarker.GetComponent<FriendHeightMarker>();
                if (markerComp == null)
                {
                    Debug.LogError("Failed to get HeightMarker component");
                    // Stops at the first instance without the component; markers already added
                    // stay in the list.
                    return;
                }
                markerComp.InitMarker(score, m_canvas);
                m_markers.Add(markerComp);
            }
        }

        void DestroyMarkers()
        {
            foreach (FriendHeightMarker marker in m_markers)
            {
                Destroy(marker.gameObject);
            }
            m_markers.Clear();
            // A null list is what lets the next LateUpdate rebuild the markers when the display
            // conditions hold.
            m_markers = null;
        }

        void UpdateMarkers()
        {
            foreach (FriendHeightMarker marker in m_markers)
            {
                marker.UpdateMarker();
            }
        }
    }
}
