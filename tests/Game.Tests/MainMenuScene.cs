/*
 * Builds in code the MainMenu scene that the menu code expects, and sets private serialized fields
 * through SceneData.Set by their names. Build runs on each load of the scene, so the public fields
 * always point at the objects from the latest load and stay null before the first one.
 * ScenarioInfos must be assigned before the scene loads, because Build reads it. The static
 * helpers make children, labels, message box prefabs and connecting panel prefabs, and MenuTests
 * reuses them. MenuTest adds boot and scene-load steps that wait on the loop run by EngineDriver.
 */
using System.Linq;
using Balancity.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Balancity.Tests
{
    /// <summary>
    /// What the MainMenu scene holds for the menu code: the manager, its panels and the fields
    /// they read. Registered on construction; built again on each load of the scene.
    /// </summary>
    public sealed class MainMenuScene
    {
        /// <summary>
        /// Empty by default, so Build's loop does nothing. Tests assign an array before booting,
        /// and Build then fills each entry's locked image and new icon in place.
        /// </summary>
        public ScenariosMenuPanel.ScenarioInfo[] ScenarioInfos = new ScenariosMenuPanel.ScenarioInfo[0];
        public MainMenuManager Manager;
        public SplashPanel Splash;
        public UpdateAvailableMenuPanel UpdatePanel;
        public MainMenuPanel Main;
        public ScenariosMenuPanel Scenarios;
        public Text MaxHeight;
        public Text ChallengesCount;
        public GameObject NewChallenges;
        public GameObject NewScenarios;
        public Animation IntroAnimation;
        public GameObject MessageBoxPrefab;

        public MainMenuScene()
        {
            // Only registers the builder, so no object exists until the scene is loaded.
            EngineDriver.RegisterScene(MainMenuManager.SceneName, Build);
        }

        private void Build()
        {
            Manager = new GameObject("MainMenuManager").AddComponent<MainMenuManager>();
            Transform root = Manager.transform;
            // A one-button prefab, kept for tests that open their own boxes and also used as the
            // Facebook connecting panel's error box.
            MessageBoxPrefab = MessageBoxPanelPrefab(1);

            // Scenarios is built before Main, because Main's m_scenariosPanel field must refer to
            // it.
            Scenarios = Panel<ScenariosMenuPanel>(root);
            foreach (ScenariosMenuPanel.ScenarioInfo info in ScenarioInfos)
            {
                // Every info gets new objects, even though the names repeat under the same panel.
                info.m_lockedImage = Child(Scenarios.transform, "Locked");
                info.m_newIcon = Child(Scenarios.transform, "New");
            }
            SceneData.Set(Scenarios, "m_scenariosInfo", ScenarioInfos);

            Main = Panel<MainMenuPanel>(root);
            // The [MAXHEIGHT] token is what MenuTests expects to be replaced: a max height of 42
            // reads "Max height 42 m".
            SceneData.Set(Main, "m_maxHeight", MaxHeight = Label(Main.transform, "Max height [MAXHEIGHT] m"));
            SceneData.Set(Main, "m_connectButton", Child(Main.transform, "Connect"));
            SceneData.Set(Main, "m_challengesCountText", ChallengesCount = Label(Main.transform, ""));
            SceneData.Set(Main, "m_newChallenges", NewChallenges = Child(Main.transform, "NewChallenges"));
            SceneData.Set(Main, "m_newScenarios", NewScenarios = Child(Main.transform, "NewScenarios"));
            SceneData.Set(Main, "m_scenariosPanel", Scenarios);

            UpdatePanel = Panel<UpdateAvailableMenuPanel>(root);
            UpdatePanel.m_continue_button = Child(UpdatePanel.transform, "Continue");

            // A 5-second intro clip on a Camera child. Tests check that it plays when the main
            // panel opens.
            IntroAnimation = Child(root, "Camera").AddComponent<Animation>();
            EngineDriver.AddClip(IntroAnimation, EngineDriver.CreateClip("MainMenuCameraIn", 5.0f));

            // Splash comes after Main, UpdatePanel and IntroAnimation, because its fields refer to
            // all three.
            Splash = Panel<SplashPanel>(root);
            SceneData.Set(Splash, "m_playButton", Child(Splash.transform, "Play"));
            SceneData.Set(Splash, "m_connectButton", Child(Splash.transform, "Connect"));
            SceneData.Set(Splash, "m_mainMenuPanel", Main);
            SceneData.Set(Splash, "m_mainMenuIntroAnim", IntroAnimation);
            SceneData.Set(Splash, "m_updateAvailablePanel", UpdatePanel);
            SceneData.Set(Splash, "m_facebookConnectingPrefab", ConnectingPanelPrefab<FacebookConnectingPanel>(MessageBoxPrefab));

            // The manager's first panel is the proxy that holds the splash, not the splash itself.
            SplashProxyPanel proxy = Panel<SplashProxyPanel>(root);
            SceneData.Set(proxy, "m_splashPanel", Splash);
            SceneData.Set(Manager, "m_firstPanel", proxy);
        }

        /// <summary>
        /// Each call makes a new object, even for a name already used. Children created inactive
        /// are used for panels and for icons that the code switches on.
        /// </summary>
        public static GameObject Child(Transform parent, string name, bool active = true)
        {
            GameObject child = new GameObject(name);
            child.SetActive(active);
            child.transform.SetParent(parent);
            return child;
        }

        public static Text Label(Transform parent, string text)
        {
            Text label = Child(parent, "Text").AddComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// The message a message box panel shows.
        /// </summary>
        public static string MessageOf(BaseMenuPanel panel)
        {
            // Single needs exactly one child object named Text. Label creates those, while the
            // button texts in MessageBoxPanelPrefab sit on Button0, Button1 and so on, so only the
            // message label matches.
            return panel.GetComponentsInChildren<Text>().Single(text => text.gameObject.name == "Text").text;
        }

        /// <summary>
        /// A scene panel: inactive until the manager opens it.
        /// </summary>
        public static T Panel<T>(Transform parent) where T : BaseMenuPanel
        {
            return Child(parent, typeof(T).Name, false).AddComponent<T>();
        }

        /// <summary>
        /// A message box panel prefab with that many buttons, each with its label.
        /// </summary>
        public static GameObject MessageBoxPanelPrefab(int buttons)
        {
            GameObject prefab = EngineDriver.CreatePrefab("MessageBoxPanel");
            Button[] buttonArray = new Button[buttons];
            Text[] texts = new Text[buttons];
            // Button texts are created before the message label, so they come first in child
            // order. A two-button box therefore reads Yes, No, then the message.
            for (int i = 0; i < buttons; i++)
            {
                GameObject button = Child(prefab.transform, "Button" + i);
                buttonArray[i] = button.AddComponent<Button>();
                texts[i] = button.AddComponent<Text>();
            }
            Text message = Label(prefab.transform, "");
            MessageBoxPanel panel = prefab.AddComponent<MessageBoxPanel>();
            // The length of these arrays must match a MessageBox definition's button count. With a
            // mismatch, MenuTests expects one logged error and an empty message.
            SceneData.Set(panel, "m_buttons", buttonArray);
            SceneData.Set(panel, "m_buttonTexts", texts);
            SceneData.Set(panel, "m_messageText", message);
            return prefab;
        }

        /// <summary>
        /// A message box on host: its message term and one button per term; the last button is
        /// the one the back key presses.
        /// </summary>
        public static MessageBox Box(GameObject host, GameObject panelPrefab, string message, params string[] buttonTerms)
        {
            MessageBox box = host.AddComponent<MessageBox>();
            SceneData.Set(box, "m_panelPrefab", panelPrefab);
            // Each button gets its own empty click event. The cancel index is the last term, so
            // two terms give 1 and no terms would give -1.
            SceneData.Set(box, "m_buttons", new MessageBox.Definition
            {
                m_messageTerm = message,
                m_buttons = buttonTerms.Select(term => new MessageBox.Button { m_textTerm = term, m_onClick = new Button.ButtonClickedEvent() }).ToArray(),
                m_cancelButtonIdx = buttonTerms.Length - 1,
            });
            return box;
        }

        /// <summary>
        /// A connecting panel prefab: its enter transition starts the sign-in; its error box has
        /// one button.
        /// </summary>
        public static GameObject ConnectingPanelPrefab<T>(GameObject messageBoxPrefab) where T : BaseMenuPanel
        {
            GameObject prefab = EngineDriver.CreatePrefab(typeof(T).Name);
            prefab.AddComponent<UnscaledAnimation>();
            T panel = prefab.AddComponent<T>();
            // A 0.25-second enter clip. Tests run 1.5 seconds after opening the panel before they
            // check what it did.
            SceneData.Set(panel, "m_enterTransition", EngineDriver.CreateClip("Enter", 0.25f));
            SceneData.Set(panel, "m_messageBoxError", Box(prefab, messageBoxPrefab, "connect_error", "generic_ok"));
            return prefab;
        }
    }

    /// <summary>
    /// Base for menu tests. The waits fail the test if their condition is not met within 30 seconds
    /// of driven time.
    /// </summary>
    public abstract class MenuTest : EngineTest
    {
        protected static ProgressionManager Progression => ProgressionManager.Instance;

        protected static int LastLogIndex(string text)
        {
            // Returns the index of the last log line containing the text, or -1 if there is none.
            return EngineDriver.Log.ToList().FindLastIndex(line => line.Contains(text));
        }

        /// <summary>
        /// Boots as the host does and runs until the main menu has loaded and its first panels
        /// have had their frames.
        /// </summary>
        protected static void BootToMainMenu(GlobalConfig config = null)
        {
            BootScene.Build(config);
            // RunUntil returns false if MainMenuLoaded stays false for the whole 30 seconds, which
            // fails the boot.
            Assert.True(EngineDriver.RunUntil(Program.MainMenuLoaded, 30.0f));
            EngineDriver.RunSeconds(0.5f);
        }

        protected static void LoadScene(string name)
        {
            Loading.Instance.LoadScene(name);
            // Waits on GetIsLoading rather than a fixed time, so the assertions that follow see
            // the scene rebuilt by its registered builder.
            Assert.True(EngineDriver.RunUntil(() => !Loading.Instance.GetIsLoading(), 30.0f));
        }
    }
}
