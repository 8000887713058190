/*
 * Main menu manager whose StartGame hands a scene name to the loading singleton.
 */
using Balancity;
using UnityEngine;

namespace Balancity
{
    public class MainMenuManager : BaseMenuManager
    {
        public const string SceneName = "MainMenu";

        public void StartGame(string sceneName)
        {
            Loading.Instance.LoadScene(sceneName);
        }
    }
}
