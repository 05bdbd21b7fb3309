/*
 * Exercises the player-facing UI and audio wiring. Each test builds scene objects with the
 * GameTest helpers, broadcasts messages on both the current and the legacy messenger, and asserts
 * what components show, play or log. Audio and PlayerUI assemble the shared fixtures. PlayerUI
 * also stores the tooltip container in _tooltips, which AssertTooltips reads, so PlayerUI must run
 * first in any test that checks tooltips. The cases cover sound delay by listener distance, HUD
 * views and dynamic tooltips, key toggles with input contexts, scroll reset timing, version and
 * link buttons, and the console's command scan rule.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using Doozy.Engine;
using Doozy.Engine.Progress;
using Doozy.Engine.UI;
using FireworksMania.Common;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using FireworksMania.UI;
using FireworksMania.UI.Tooltips;
using QFSW.QC;
using QFSW.QC.Extras;
using TMPro;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;
using Legacy = FireworksMania.Core.Common;

namespace FireworksMania.Tests
{
    public partial class FireworksPropsAndUITests
    {
        /// <summary>
        /// Minimal IHaveObjectInfo implementation that reports the GameObject's own name, so the
        /// look-at test can tell an object carrying info from a plain GameObject.
        /// </summary>
        public class ObjectInfo : MonoBehaviour, IHaveObjectInfo
        {
            public string Name => name;
            public GameObject GameObject => gameObject;
        }

        /// <summary>
        /// Tooltip container created by PlayerUI; it stays null in a test instance until PlayerUI
        /// has run.
        /// </summary>
        private Transform _tooltips;

        /// <summary>
        /// Builds the audio root: a MasterAudio plus a fallback AudioListener handed to
        /// MasterAudioManager, activated for one frame before Messenger.Cleanup is called. The
        /// fallback is returned so a test can check that it becomes the current listener again once
        /// no other listener is registered.
        /// </summary>
        private static AudioListener Audio()
        {
            var go = Build("MasterAudio");
            Add<MasterAudio>(go);
            var fallback = Add<AudioListener>(go);
            Add<MasterAudioManager>(go, ("_fallBackAudioListener", fallback));
            Activate(go);
            Messenger.Cleanup();
            return fallback;
        }

        private static TooltipMetadata Tooltip(string text) => Asset<TooltipMetadata>(("LocalizedDescription", new LocalizedString(text)));

        /// <summary>
        /// Creates the input manager and console objects first, then a TooltipUIItem prefab with a
        /// main label and a custom-text panel, then the PlayerUI object. On that object, UIView 0
        /// shows object info and UIView 1 shows throwing force, and the manager gets two HUD
        /// canvases plus the Tools and Inventory toggle tooltips. Ten frames are run before
        /// returning so the toggle tooltips exist under _tooltips when tests inspect them.
        /// </summary>
        private GameObject PlayerUI()
        {
            Add<InputManager>(new GameObject("Input"));
            Add<QuantumConsole>(new GameObject("Console"));
            var prefab = Engine.CreatePrefab("TooltipItem");
            var panel = Child("Custom", prefab.transform);
            var item = Add<TooltipUIItem>(prefab, ("_textLabel", Add<TextMeshProUGUI>(prefab)), ("_customTextLabel", Add<TextMeshProUGUI>(panel)), ("_customToolTipPanel", panel));
            var go = Build("PlayerUI");
            _tooltips = Child("Tooltips", go.transform).transform;
            Add<TooltipUIManager>(go, ("_tooltipUIItemPrefab", item), ("_tooltipContainer", _tooltips));
            var views = new[] { Add<UIView>(go), Add<UIView>(go) };
            Add<PickedUpObjectThrowingForceUIController>(go, ("_progressor", Add<Progressor>(go)));
            Add<PlayerUIManager>(go, ("_hudCanvases", new[] { Add<Canvas>(go), Add<Canvas>(go) }), ("_objectInfoView", views[0]), ("_throwingForceView", views[1]),
                ("_objectInfoLabel", Add<TextMeshProUGUI>(go)), ("ToolMenuToggleToolTip", Tooltip("Tools")), ("InventoryToggleToolTip", Tooltip("Inventory")));
            Activate(go, 10);
            return go;
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects, so requiring both toggle tooltips in
        /// order every time also checks that hiding is done by scaling to zero and never by
        /// deactivating the item.
        /// </summary>
        private void AssertTooltips(bool shown)
        {
            Assert.Equal(new[] { "Tools", "Inventory" }, _tooltips.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
            Assert.All(_tooltips.GetComponentsInChildren<TooltipUIItem>(), t => Assert.True(t.IsShown == shown && t.transform.localScale == (shown ? Vector3.one : Vector3.zero)));
        }

        [Fact]
        public void SoundsPlayDelayedByDistanceToTheCurrentListener()
        {
            var fallback = Audio();
            var rocket = new GameObject("Rocket").transform;
            rocket.position = new Vector3(686, 0, 0);
            Messenger.Broadcast(new MessengerEventPlaySound("Hiss", rocket, true, true));
            Legacy.Messenger.Broadcast("PlaySound", new Legacy.MessengerEventPlaySound("Bang", rocket));
            Messenger.Broadcast(new MessengerEventStopSound("Hiss", rocket));
            Legacy.Messenger.Broadcast("StopSound", new Legacy.MessengerEventStopSound("Bang", rocket));
            var player = new GameObject("Player").AddComponent<AudioListener>();
            player.transform.position = new Vector3(0, 343, 0);
            Messenger.Broadcast(new MessengerEventRegisterAudioListener(player));
            var far = new Vector3(0, 1372, 0);
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3("Pop", far, true));
            // Unregistering with null is expected to hand listening back to the fallback listener
            // and enable it.
            Messenger.Broadcast(new MessengerEventRegisterAudioListener(null));
            Assert.True(MasterAudio.CurrentListener == fallback && fallback.enabled);
            Legacy.Messenger.Broadcast("PlaySoundAtVector3", new Legacy.MessengerEventPlaySoundAtVector3("Bop", far, true));
            // The expected delays equal the distance divided by 343. The rocket is 686 units from
            // the fallback listener at the origin, giving 2. Pop at y 1372 is 1029 from the player
            // at y 343, giving 3. After the player is unregistered, Bop is measured from the
            // origin again: 1372 / 343 = 4. The legacy PlaySound (Bang) is expected with no delay
            // and no follow.
            Assert.Equal(new[] { ("Hiss", rocket, true, 2f), ("Bang", rocket, false, 0f), ("Pop", null, false, 3f), ("Bop", null, false, 4f) },
                MasterAudio.Played.Select(p => (p.Group, p.Transform, p.Follow, p.Delay)));
            Assert.Equal(new[] { ("Hiss", rocket), ("Bang", rocket) }, MasterAudio.Stopped.Select(s => (s.Group, s.Transform)));
        }

        [Fact]
        public void PlayerUIShowsObjectInfoForceAndDynamicTooltips()
        {
            var go = PlayerUI();
            var (label, views) = (go.GetComponent<TextMeshProUGUI>(), go.GetComponents<UIView>());
            Messenger.Broadcast(new MessengerEventPlayerLookAtObject(Add<ObjectInfo>(new GameObject("Big Crate")).gameObject));
            Assert.Equal((true, "Big Crate"), (views[0].IsVisible, label.text));
            // A GameObject without IHaveObjectInfo hides the info view; passing null then clears
            // the label text.
            Messenger.Broadcast(new MessengerEventPlayerLookAtObject(new GameObject("Rock")));
            Assert.False(views[0].IsVisible);
            Messenger.Broadcast(new MessengerEventPlayerLookAtObject(null));
            Assert.Equal("", label.text);
            // A force of zero hides the throwing-force view; a positive force shows it and is
            // passed straight to the progressor as its progress.
            Messenger.Broadcast(new MessengerEventPickedUpObjectThrowingForceChanged(0f));
            Assert.False(views[1].IsVisible);
            Messenger.Broadcast(new MessengerEventPickedUpObjectThrowingForceChanged(0.4f));
            Assert.Equal((true, 0.4f), (views[1].IsVisible, go.GetComponent<Progressor>().Progress));
            var use = Tooltip("Use");
            Messenger.Broadcast(new MessengerEventTooltipDynamic(use, null, true, "Light fuse"));
            // The dynamic tooltip becomes the third child, after the Tools and Inventory toggle
            // tooltips created by PlayerUI.
            var tip = _tooltips.GetChild(2).GetComponent<TooltipUIItem>();
            var custom = Inspector.Get<TextMeshProUGUI>(tip, "_customTextLabel");
            Assert.Equal((true, true, "Light fuse"), (tip.IsShown, custom.gameObject.activeSelf, custom.text));
            Messenger.Broadcast(new MessengerEventTooltipDynamic(use, null, false));
            Assert.False(tip.IsShown);
            // Showing the same metadata again without custom text reuses the item but leaves its
            // custom panel inactive.
            Messenger.Broadcast(new MessengerEventTooltipDynamic(use, null, true));
            Assert.True(tip.IsShown && !custom.gameObject.activeSelf);
            // After the UI object is destroyed and a frame has run, a further look-at message must
            // not update the label, which keeps its cleared text.
            Object.Destroy(go);
            Engine.RunFrames(1);
            Messenger.Broadcast(new MessengerEventPlayerLookAtObject(Add<ObjectInfo>(new GameObject("Rocket")).gameObject));
            Assert.Equal("", label.text);
        }

        [Fact]
        public void HudKeyTogglesHudAndConsoleKeyTogglesConsole()
        {
            var huds = PlayerUI().GetComponents<Canvas>();
            // One HideHUD tap disables both HUD canvases and the next tap enables them again.
            Tap("UI/HideHUD");
            Assert.All(huds, c => Assert.False(c.enabled));
            Tap("UI/HideHUD");
            // Opening the console switches input to TextInput, and closing it goes back to
            // GamePlay.
            Tap("UI/Console");
            Assert.All(huds, c => Assert.True(c.enabled));
            Assert.Equal((true, InputContext.TextInput), (QuantumConsole.Instance.IsActive, InputManager.Instance.CurrentContext));
            Tap("UI/Console");
            Assert.Equal((false, InputContext.GamePlay), (QuantumConsole.Instance.IsActive, InputManager.Instance.CurrentContext));
            // When the console is opened from GameMenu, closing it is expected to return to
            // GameMenu rather than to GamePlay.
            InputManager.Instance.SetContext(InputContext.GameMenu);
            QuantumConsole.Instance.Activate();
            QuantumConsole.Instance.Deactivate();
            Assert.Equal(InputContext.GameMenu, InputManager.Instance.CurrentContext);
        }

        [Theory]
        [InlineData("Player/Inventory", InputContext.GameInventory, "Inventory", true)]
        [InlineData("Player/ToolMenu", InputContext.GameToolMenu, "ToolMenu", false)]
        public void MenuKeyOpensItsMenuThenClosesIt(string key, InputContext context, string menu, bool pressAgain)
        {
            PlayerUI();
            AssertTooltips(true);
            // The key is held for ten frames before the last sent event, the input context and the
            // hidden tooltips are checked.
            Keyboard.Press(key);
            Engine.RunFrames(10);
            Assert.Equal((context, "Show" + menu), (InputManager.Instance.CurrentContext, GameEventMessage.SentEvents.Last()));
            AssertTooltips(false);
            Keyboard.Release(key);
            // ToolMenu closes when its key is released, while Inventory stays open until a second
            // tap. Both rows then expect GamePlay, a Hide event and the toggle tooltips shown
            // again.
            if (pressAgain) Tap(key);
            Engine.RunFrames(10);
            Assert.Equal((InputContext.GamePlay, "Hide" + menu), (InputManager.Instance.CurrentContext, GameEventMessage.SentEvents.Last()));
            AssertTooltips(true);
        }

        [Theory]
        [InlineData(ScrollViewResetter.ResetOn.OnStart, 0.5f)]
        [InlineData(ScrollViewResetter.ResetOn.OnEnable, 0.25f)]
        public void ScrollViewResetsOnStartOrOnEachEnable(ScrollViewResetter.ResetOn on, float afterReEnable)
        {
            var go = Build("Scroll");
            var scroll = Add<ScrollRect>(go);
            Add<ScrollViewResetter>(go, ("_restOn", on), ("_verticalPosition", 0.25f), ("_horizontalPosition", 0.75f));
            Activate(go);
            Assert.Equal((0.25f, 0.75f), (scroll.verticalNormalizedPosition, scroll.horizontalNormalizedPosition));
            // With OnStart, the 0.5 set after startup survives a disable and re-enable; with
            // OnEnable, each activation restores 0.25.
            scroll.verticalNormalizedPosition = 0.5f;
            go.SetActive(false);
            Activate(go);
            Assert.Equal(afterReEnable, scroll.verticalNormalizedPosition);
        }

        [Fact]
        public void VersionLabelAndLinkButtons()
        {
            const string url = "https://discord.gg/fm";
            var go = Build("Menu");
            var label = Add<TextMeshProUGUI>(go);
            Add<VersionLabel>(go);
            var button = Add<Button>(go);
            // The Url field is set before activation and the click is wired to GotoUrl, so
            // invoking onClick should record a UrlOpened analytics event carrying the URL and log
            // an OpenURL line.
            button.onClick.AddListener(Add<GotoUrlButton>(go, ("Url", url)).GotoUrl);
            var privacy = Add<AnalyticsDataPrivacyButton>(go);
            Activate(go);
            Assert.Equal("v" + Application.version, label.text);
            button.onClick.Invoke();
            Assert.Equal(url, Analytics.Events.Single(e => e.Name == "UrlOpened").Data["Url"]);
            Assert.True(Logged("OpenURL: " + url));
            // The privacy button is expected to log an OpenURL for the analytics service's privacy
            // page, and OptOut to set the service's opted-out flag.
            privacy.ShowPrivacyPage();
            Assert.True(Logged("OpenURL: " + AnalyticsService.Instance.PrivacyUrl));
            privacy.OptOut();
            Assert.True(AnalyticsService.OptedOut);
        }

        [Fact]
        public void ScanRuleRejectsListedBuiltinCommands()
        {
            // The rule must reject each listed built-in console command type and still accept an
            // unrelated game type such as MasterAudioManager.
            var rule = new ExcludeUnwantedBuiltinCommandsScanRule();
            Assert.All(new[] { typeof(SceneCommands), typeof(HttpCommands), typeof(FileCommands), typeof(CoroutineCommands), typeof(MegaCommands), typeof(TypeCommands),
                typeof(QuantumMacros), typeof(GraphicsCommands), typeof(ScreenCommands), typeof(QuantumRegistry) }, t => Assert.Equal(ScanRuleResult.Reject, rule.ShouldScan(t)));
            Assert.Equal(ScanRuleResult.Accept, rule.ShouldScan(typeof(MasterAudioManager)));
        }
    }
}
