/*
 * Checks the Loading singleton's scene switching and its loading-screen hint. The first test
 * registers a City scene that counts its builds, loads it from the main menu, then reloads it with
 * time paused. The second fills the hint terms and checks the text shown while the boot load runs.
 */
using System.Linq;
using Balancity.Host;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Balancity.Tests
{
    public class SceneLoadTests : MenuTest
    {
        [Fact]
        public void LoadSceneGoesThroughTheEmptySceneAndReloadBuildsTheSceneAgain()
        {
            // builds counts how often City is built, and content holds the object of the latest
            // build, so a reload can be told apart from the first load.
            int builds = 0;
            GameObject content = null;
            EngineDriver.RegisterScene("City", () =>
            {
                builds++;
                content = new GameObject("CityContent");
            });
            BootToMainMenu();
            GameObject menuObject = new GameObject("MenuObject");
            Hint loadingPanel = Loading.Instance.GetComponentsInChildren<Hint>(true)[0];

            Loading.Instance.LoadScene("City");
            Assert.True(Loading.Instance.GetIsLoading());
            Assert.True(loadingPanel.gameObject.activeSelf);
            Assert.True(EngineDriver.RunUntil(() => !Loading.Instance.GetIsLoading(), 30.0f));

            // Unity's == reports destroyed objects as null, so this checks that the menu scene's
            // object was torn down.
            Assert.True(menuObject == null);
            // The empty scene must be logged as loaded before City, at an index between 0 and
            // City's index.
            Assert.InRange(LastLogIndex("Scene loaded: Scenes/Empty"), 0, LastLogIndex("Scene loaded: Scenes/City"));
            Assert.False(loadingPanel.gameObject.activeSelf);
            GameObject first = content;

            Time.timeScale = 0.0f; // a load started from the pause menu
            Loading.Instance.ReloadScene();
            Assert.True(EngineDriver.RunUntil(() => !Loading.Instance.GetIsLoading(), 30.0f));
            Assert.Equal(2, builds);
            Assert.True(first == null);
            Assert.True(content != null);
            Assert.Equal("City", Loading.Instance.GetLastLoadedSceneName());
            Assert.True(ProgressionManager.Instance != null && AudioManager.Instance != null);
            Assert.Empty(Errors());
        }

        [Fact]
        public void LoadingHintShowsTheTextOfAHintTerm()
        {
            string[] hints = Enumerable.Range(0, 15).Select(i => "Hint number " + i).ToArray();
            for (int i = 0; i < hints.Length; i++)
            {
                // Term keys use two digits, from hints/hint00 to hints/hint14.
                LocalizationStandIn.Terms["hints/hint" + i.ToString("00")] = hints[i];
            }
            BootScene.Build();
            Assert.True(EngineDriver.RunUntil(() => Loading.Instance.GetIsLoading(), 1.0f));

            Hint hint = Loading.Instance.GetComponentsInChildren<Hint>()[0];
            Assert.Contains(hint.GetComponent<Text>().text, hints);
            Assert.Empty(Errors());
        }
    }
}
