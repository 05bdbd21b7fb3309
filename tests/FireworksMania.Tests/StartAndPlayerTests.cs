/*
 * Exercises game start-up and the player: the global settings initializer, the settings screen,
 * the anti-crack check, Unity services start-up, the InputManager and its input contexts, the
 * first-person controller bridge, player spawning and the object catcher. Each test seeds stored
 * settings through PlayerPrefs, builds inactive GameObjects with Build, adds components whose
 * serialized fields are given as name/value pairs through Add, and then activates them.
 * Engine.RunFrames, RunSeconds and RunUntil advance time, and Keyboard presses, releases or sets
 * named actions. Private helpers at the end assemble the shared rigs: input manager, settings
 * screen, player on a ground box, and catcher volume.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CodeStage.AntiCheat.Genuine.CodeHash;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using Enviro;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Messaging;
using FireworksMania.Initialization;
using FireworksMania.Input;
using FireworksMania.Interactions.Tools;
using FireworksMania.UI.Settings;
using TMPro;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityStandardAssets.Characters.FirstPerson;
using Xunit;
using Object = UnityEngine.Object;

namespace FireworksMania.Tests
{
    /// <summary>
    /// Inherits Build, Add, Engine, Keyboard, Logged and DataPath from GameTest; each test relies
    /// on them to create objects and drive frames.
    /// </summary>
    public class StartAndPlayerTests : GameTest
    {
        /// <summary>
        /// Probe's expected output when every action gets through, in the exact order Probe records
        /// names: button events during the first frame, then Movement and Look, then ToolMenuUp on
        /// release.
        /// </summary>
        private const string AllInput = "Flashlight,HUD,Console,Inventory,ToolMenuDown,Movement,Look,ToolMenuUp";

        [Theory]
        [InlineData(-1, 1)]
        [InlineData(60, 0)]
        public void GlobalSettingsInitializerAppliesTheStoredSettings(int frameLimit, int vSync)
        {
            PlayerPrefs.SetFloat("MasterVolume", 0.1f);
            PlayerPrefs.SetFloat("AmbientVolume", 0.01f);
            PlayerPrefs.SetInt("FrameRateLimit", frameLimit);
            PlayerPrefs.SetInt("EnableIgnitionForces", 0);
            // Starts vSync at the opposite of the expected value, so the assertion below can only
            // pass if the initializer wrote it. The data rows pair a frame limit of -1 (no limit)
            // with vSync 1 and a limit of 60 with vSync 0.
            QualitySettings.vSyncCount = 1 - vSync;
            var mixer = ScriptableObject.CreateInstance<AudioMixer>();
            var go = Build("Bootstrapper");
            Add<GlobalSettingsInitializer>(go, ("MasterAudioMixer", mixer));
            go.SetActive(true);
            // Checked before any frame runs, so the stored 0 must already be applied when the
            // object is activated, while the mixer and frame settings are only checked after one
            // frame.
            Assert.False(CoreSettings.EnableIgnitionForces);
            Engine.RunFrames(1);
            // The expected decibels match 20·log10 of the stored volumes: 0.1 gives -20 dB and
            // 0.01 gives -40 dB.
            AssertMixer(mixer, -20f, -40f);
            Assert.Equal(vSync, QualitySettings.vSyncCount);
            Assert.Equal(frameLimit, Application.targetFrameRate);
        }

        [Fact]
        public void GlobalSettingsInitializerWithoutMixerLogsItsException()
        {
            var go = Build("Bootstrapper");
            Add<GlobalSettingsInitializer>(go);
            go.SetActive(true);
            Engine.RunFrames(1);
            // The missing mixer ends up as a logged exception after the frame rather than escaping
            // into the test.
            Assert.True(Logged("UnityException: Missing initial MasterAudioMixer - game can't start", LogType.Exception));
        }

        [Theory]
        [InlineData(1, 0, 1, 1)]
        [InlineData(3, 60, 2, 0)]
        public void SettingsScreenShowsStoredValuesAndApplyStoresThem(int quality, int frameLimit, int enviroQuality, int vSync)
        {
            PlayerPrefs.SetInt("AutoDespawnFireworks", 0);
            PlayerPrefs.SetFloat("MouseSensitivity", 3f);
            var input = StartInput();
            var enviro = Build("Enviro");
            Add<EnviroManager>(enviro);
            enviro.SetActive(true);
            var mixer = ScriptableObject.CreateInstance<AudioMixer>();
            var ui = BuildSettingsScreen(mixer);
            Engine.RunFrames(1);
            // Right after the first frame the screen must show the seeded PlayerPrefs: despawn off
            // and sensitivity 3. The dropdowns start at quality index 2 and resolution index 3.
            Assert.False(ui.AutoDespawnFireworksToggle.isOn);
            Assert.Equal(3f, ui.MouseSensitivitySlider.value);
            Assert.Equal(2, ui.QualityDropDown.value);
            Assert.Equal(3, ui.ResolutionDropDown.value);

            ui.QualityDropDown.value = quality;
            ui.ResolutionDropDown.value = 0;
            ui.FullscreenToggle.isOn = false;
            // The rows show the rules being checked: frame limit 0 comes with vSync 1 and limit 60
            // with vSync 0. Quality 1 selects Enviro quality 1 and quality 3 selects Enviro
            // quality 2.
            ui.FrameRateLimitSlider.value = frameLimit;
            ui.MouseInvertYToggle.isOn = true;
            ui.MouseSensitivitySlider.value = 2f;
            ui.MasterVolumeSlider.value = 0.1f;
            ui.AmbientVolumeSlider.value = 0.01f;
            ui.EnableCameraShakeToggle.isOn = false;
            ui.Apply();

            Assert.Equal(quality, QualitySettings.GetQualityLevel());
            // Resolution index 0 with the fullscreen toggle off is expected to give a 1280×720
            // window.
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Equal((frameLimit, vSync), (Application.targetFrameRate, QualitySettings.vSyncCount));
            AssertMixer(mixer, -20f, -40f);
            var enviroQualities = EnviroManager.instance.Quality.Settings;
            Assert.Same(enviroQualities.Qualities[enviroQuality], enviroQualities.defaultQuality);
            Assert.False(CoreSettings.EnableCameraShake);
            Assert.False(CoreSettings.AutoDespawnFireworks);
            // Apply also pushes sensitivity into the running InputManager, and turning invert-Y on
            // shows up as a modifier of -1.
            Assert.Equal((2f, -1), (input.LookDeltaSensitivity, input.MouseInvertYModifier));

            // Resets the engine but keeps the data path, so the GlobalSettings read next must come
            // from what Apply stored, not from live objects.
            Engine.Reset(DataPath);
            Assert.Equal((2f, true, false, frameLimit), (GlobalSettings.LookSensitivity, GlobalSettings.MouseInvertYEnabled, GlobalSettings.EnableCameraShake, GlobalSettings.FrameRateLimit));
            Assert.Equal((0.1f, 0.01f), (GlobalSettings.MasterVolume, GlobalSettings.AmbientVolume));
            ui = BuildSettingsScreen(mixer);
            Engine.RunFrames(1);
            // A freshly built screen after the reset must show the applied quality, resolution and
            // fullscreen values again.
            Assert.Equal((quality, 0, false), (ui.QualityDropDown.value, ui.ResolutionDropDown.value, ui.FullscreenToggle.isOn));
        }

        [Fact]
        public void SliderActionsRaiseAndLowerTheSliderByOne()
        {
            var go = Build("Slider");
            // The slider runs from its default minimum to 10 and starts at 5, so one step up gives
            // 6 and two steps down give 4.
            var slider = Add<Slider>(go, ("_maxValue", 10f), ("_value", 5f));
            var actions = Add<SliderActions>(go);
            go.SetActive(true);
            Engine.RunFrames(1);
            actions.IncreaseValue();
            Assert.Equal(6f, slider.value);
            actions.DecreaseValue();
            actions.DecreaseValue();
            Assert.Equal(4f, slider.value);
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("summary💖filehash1💖filehash2", true)]
        [InlineData("{S}💖{F}", false)]
        [InlineData("summary💖{F}", false)]
        public void AntiCrackCheckWarnsOnlyForHashesOfAnotherBuild(string stored, bool warned)
        {
            // Hashes the current build so the stored file can be made to match it (via {S} and
            // {F}) or differ from it.
            CodeHashGenerator.Generate();
            var current = CodeHashGenerator.LastResult;
            // With null, no file is written. The other rows write, in turn, foreign summary and
            // file hashes, both current hashes, and a foreign summary with current file hashes.
            // Only the fully foreign row must raise the warning.
            if (stored != null)
            {
                var text = stored.Replace("{S}", current.SummaryHash).Replace("{F}", string.Join(AntiCrackInitializer.Separator, current.FileHashes));
                // Runs the text through ObscuredString.Decrypt with the initializer's StringKey,
                // turns it into bytes with the initializer's own UnicodeCharsToBytes, and writes
                // it to the initializer's FileName under Application.dataPath.
                var chars = ObscuredString.Decrypt(text.ToCharArray(), AntiCrackInitializer.StringKey).ToCharArray();
                File.WriteAllBytes(Path.Combine(Application.dataPath, AntiCrackInitializer.FileName), AntiCrackInitializer.UnicodeCharsToBytes(chars));
            }
            var go = Build("Bootstrapper");
            Add<AntiCrackInitializer>(go);
            go.SetActive(true);
            Engine.RunFrames(1);
            Assert.Equal(warned, Logged("[CRACKED VERSION]", LogType.Warning));
            // The warning and the analytics event must appear together or not at all.
            Assert.Equal(warned, AnalyticsService.RecordedEvents.Exists(e => e.EventName == "houston_we_have_a_problem"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("No internet")]
        public void UnityServicesInitializeAndALostConsentCheckIsLogged(string failure)
        {
            // A non-null value makes the stubbed analytics consent check fail with that message.
            AnalyticsService.ConsentCheckFailure = failure;
            var go = Build("Bootstrapper");
            Add<UnityServiceInitializer>(go);
            go.SetActive(true);
            // Two frames are run before the state is checked. The services must reach Initialized
            // even when the consent check fails; the failure is only logged as an exception.
            Engine.RunFrames(2);
            Assert.Equal(ServicesInitializationState.Initialized, UnityServices.State);
            Assert.Equal(failure != null, Logged("ConsentCheckException: No internet", LogType.Exception));
        }

        [Fact]
        public void InputManagerTurnsActionsIntoState()
        {
            PlayerPrefs.SetFloat("MouseSensitivity", 2f);
            PlayerPrefs.SetInt("MouseInvertYEnabledKey", 1);
            var input = StartInput();
            var frames = new List<string>();
            // Records one three-character code per update: pressed, triggered and canceled, each
            // as 1 or 0.
            Action record = () => frames.Add($"{B(input.PrimaryActionPressed)}{B(input.PrimaryActionTriggered)}{B(input.PrimaryActionCanceled)}");
            Engine.Updated += record;
            Keyboard.Press("Player/PrimaryAction");
            Keyboard.Set("Player/Look", new Vector2(1f, 2f));
            Keyboard.Set("Player/Movement", new Vector2(0.5f, 1f));
            Keyboard.Set("Player/Modifier", 1f);
            Engine.RunFrames(2);
            Keyboard.Release("Player/PrimaryAction");
            Engine.RunFrames(2);
            Engine.Updated -= record;
            // The press gives "110" on its first frame and "100" while held. The release gives
            // "001" on the next frame and "000" after that, so triggered and canceled each last a
            // single frame.
            Assert.Equal(new[] { "110", "100", "001", "000" }, frames);
            // A stored sensitivity of 2 doubles the raw look of (1, 2) to (2, 4). The stored
            // invert flag of 1 gives the -1 modifier, while movement and modifier pass through
            // unchanged.
            Assert.Equal(new Vector2(2f, 4f), input.LookDelta);
            Assert.Equal(-1, input.MouseInvertYModifier);
            Assert.Equal(new Vector2(0.5f, 1f), input.Movement);
            Assert.Equal(1f, input.Modifier);
        }

        [Theory]
        [InlineData(InputContext.GamePlay, null, AllInput, CursorLockMode.Locked)]
        [InlineData(InputContext.GameMenu, null, "", CursorLockMode.None)]
        [InlineData(InputContext.GameInventory, null, "Inventory,Movement", CursorLockMode.None)]
        [InlineData(InputContext.GameToolMenu, null, "ToolMenuDown,Movement,ToolMenuUp", CursorLockMode.None)]
        [InlineData(InputContext.TextInput, null, "Console", CursorLockMode.None)]
        [InlineData(InputContext.GamePlay, true, "Flashlight,HUD,Console,Inventory,ToolMenuDown,ToolMenuUp", CursorLockMode.None)]
        [InlineData(InputContext.GameMenu, false, "Movement,Look", CursorLockMode.Locked)]
        public void InputContextsAndUIModeChooseWhatInputIsHeard(InputContext context, bool? showCursor, string heard, CursorLockMode cursor)
        {
            var input = StartInput();
            input.SetContext(context);
            // Broadcasts the UI mode with the cursor shown and its opposite as the second flag.
            // Showing the cursor in GamePlay drops Movement and Look and unlocks the cursor.
            // Hiding it in GameMenu brings back only Movement and Look and locks the cursor.
            if (showCursor != null) Messenger.Broadcast(new MessengerEventChangeUIMode(showCursor.Value, !showCursor.Value));
            Assert.Equal(heard, Probe(input));
            // The cursor must be visible exactly when it is unlocked.
            Assert.Equal((cursor, cursor == CursorLockMode.None), (Cursor.lockState, Cursor.visible));
        }

        [Theory]
        [InlineData(false, 5f, -2f)]
        [InlineData(true, 10f, 2f)]
        public void BridgeMovesAndTurnsThePlayer(bool runInvertAndJump, float speed, float pitch)
        {
            // One flag drives three things: invert-Y, running and jumping. Walking is expected at
            // 5 units per second and running at 10. Pitch is expected at -2 degrees normally and
            // +2 when inverted.
            GlobalSettings.MouseInvertYEnabled = runInvertAndJump;
            StartInput();
            var (player, camera) = BuildPlayer(false, Vector3.zero);
            Keyboard.Set("Player/Movement", new Vector2(0f, 1f));
            if (runInvertAndJump)
            {
                Keyboard.Press("Player/Running");
                Keyboard.Press("Player/Jump");
            }
            var height = player.transform.position.y;
            Look(new Vector2(1f, 1f));
            // The jump must already have lifted the player during the look frames; without it the
            // height stays the same.
            Assert.Equal(runInvertAndJump, player.transform.position.y > height);
            var start = player.transform.position;
            Engine.RunFrames(10);
            var moved = player.transform.position - start;
            // Drops the vertical part so jumping and gravity don't affect the speed check. For
            // example, at speed 5 the ten frames must cover 5·10·DeltaTime horizontally.
            moved.y = 0f;
            Assert.Equal(speed * 10 * Engine.DeltaTime, moved.magnitude, 3);
            // A look input of 1 on x turns the player by 2 degrees of yaw.
            Assert.Equal(2f, player.transform.eulerAngles.y, 3);
            Assert.Equal(pitch, Mathf.DeltaAngle(0f, camera.localEulerAngles.x), 3);
        }

        [Fact]
        public void PlayerDoesNotTurnWhileRotationIsLocked()
        {
            StartInput();
            var (player, _) = BuildPlayer(false, Vector3.zero);
            // While the lock is on, the same look input that normally gives 2 degrees must leave
            // the yaw at 0.
            Messenger.Broadcast(new MessengerEventPlayerLockRotationRequest(true));
            Look(new Vector2(1f, 0f));
            Assert.Equal(0f, player.transform.eulerAngles.y, 3);
            Messenger.Broadcast(new MessengerEventPlayerLockRotationRequest(false));
            Look(new Vector2(1f, 0f));
            Assert.Equal(2f, player.transform.eulerAngles.y, 3);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PlayerComesOnAtTheSpawnLocationAndHoldsTheAudioListener(bool withSpawnLocation)
        {
            var masterAudio = Build("MasterAudio");
            var fallback = Add<AudioListener>(masterAudio);
            // The fallback listener is the one MasterAudio must go back to once the player's
            // listener is gone.
            Add<MasterAudioManager>(masterAudio, ("_fallBackAudioListener", fallback));
            masterAudio.SetActive(true);
            var input = StartInput();
            if (withSpawnLocation)
            {
                var spawn = Build("Spawn");
                spawn.transform.position = new Vector3(10f, 2f, 3f);
                spawn.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                Add<PlayerSpawnLocation>(spawn);
                spawn.SetActive(true);
            }
            var (player, cameraTransform) = BuildPlayer(true, new Vector3(1f, 0f, 1f));
            var camera = cameraTransform.GetComponent<Camera>();
            // Before the scene-loaded message the player's camera is off, the input object is
            // inactive and the fallback listener is disabled, yet the player's own listener is
            // already MasterAudio's current listener.
            Assert.False(camera.enabled || input.gameObject.activeSelf || fallback.enabled);
            Assert.Same(player.GetComponent<AudioListener>(), MasterAudio.CurrentListener);

            var before = player.transform.position;
            // Loading a scene turns the camera and input on and moves the player to the spawn
            // location, including its 90-degree yaw. Without a spawn location the player stays put
            // and a warning is logged.
            Messenger.Broadcast(new MessengerEventLoadSceneCompleted("Map"));
            Assert.True(camera.enabled && input.gameObject.activeSelf);
            Assert.Equal(withSpawnLocation ? new Vector3(10f, 2f, 3f) : before, player.transform.position);
            Assert.Equal(withSpawnLocation ? 90f : 0f, player.transform.eulerAngles.y, 3);
            Assert.Equal(!withSpawnLocation, Logged("No 'PlayerSpawnLocation' found", LogType.Warning));

            Object.Destroy(player);
            // One frame after the player is destroyed, MasterAudio must have switched to the
            // fallback listener and enabled it.
            Engine.RunFrames(1);
            Assert.Same(fallback, MasterAudio.CurrentListener);
            Assert.True(fallback.enabled);
        }

        [Fact]
        public void PlayerStandsOnTheGroundAndOneWhoWalksOffItsEdgeFallsIntoTheCatcherAndIsRespawned()
        {
            StartInput();
            Catcher();
            var spawn = Build("Spawn");
            Add<PlayerSpawnLocation>(spawn);
            spawn.SetActive(true);
            var (player, _) = BuildPlayer(true, Vector3.zero);
            Messenger.Broadcast(new MessengerEventLoadSceneCompleted("Map"));
            // Lets the character settle; at y 0 it stands on the ground box, whose top face is 1
            // below the player.
            Engine.RunSeconds(4f);
            Assert.Equal(0f, player.transform.position.y, 3);
            Keyboard.Set("Player/Movement", new Vector2(0f, 1f));
            // Walking forward must carry the player off the 10-unit-wide ground and below -1
            // within two seconds.
            Assert.True(Engine.RunUntil(() => player.transform.position.y < -1f, 2f));
            Keyboard.Set("Player/Movement", Vector2.zero);
            // Exact equality with the origin shows the catcher put the player back on the spawn
            // point rather than letting it fall there.
            Assert.True(Engine.RunUntil(() => player.transform.position == Vector3.zero, 3f));
            Engine.RunSeconds(1f);
            Assert.Equal(0f, player.transform.position.y, 3);
        }

        [Theory]
        [InlineData("Enviro", true)]
        [InlineData("UseTool", true)]
        [InlineData("Crate", false)]
        public void ObjectCatcherKeepsEnviroAndToolsAndDestroysWhatFalls(string kind, bool kept)
        {
            StartInput();
            Catcher();
            var caught = Build(kind);
            Add<BoxCollider>(caught);
            Add<Rigidbody>(caught);
            if (kind == "Enviro") Add<EnviroManager>(caught);
            if (kind == "UseTool") Add<UseTool>(caught);
            caught.SetActive(true);
            Engine.RunFrames(1);
            // Moves the object straight into the catcher's volume. Unity's overloaded null check
            // is then used to tell whether it was destroyed.
            caught.transform.position = new Vector3(3f, -25f, 0f);
            Engine.RunFrames(2);
            Assert.Equal(kept, caught != null);
        }

        private static void Catcher()
        {
            var catcher = Build("ObjectCatcher");
            catcher.transform.position = new Vector3(0f, -25f, 0f);
            // A thin-height but very wide trigger centred 25 below the origin, spanning y -30 to
            // -20, so it catches anything falling off the map.
            Add<BoxCollider>(catcher, ("isTrigger", true), ("size", new Vector3(1000f, 10f, 1000f)));
            Add<ObjectCatcher>(catcher);
            catcher.SetActive(true);
        }

        private static string B(bool value) => value ? "1" : "0";

        private static void AssertMixer(AudioMixer mixer, float master, float ambient)
        {
            // Reads the exposed mixer parameters and compares them to three decimal places.
            mixer.GetFloat("MasterVolume", out var masterDb);
            mixer.GetFloat("AmbientVolume", out var ambientDb);
            Assert.Equal(master, masterDb, 3);
            Assert.Equal(ambient, ambientDb, 3);
        }

        private static InputManager StartInput()
        {
            var go = Build("InputManager");
            var input = Add<InputManager>(go);
            go.SetActive(true);
            // One frame lets the InputManager finish starting up before a test sets contexts or
            // sends input.
            Engine.RunFrames(1);
            return input;
        }

        private static SettingUIManager BuildSettingsScreen(AudioMixer mixer)
        {
            var go = Build("Settings");
            Toggle T() => Add<Toggle>(go);
            // Slider ranges set the limits that stored and applied values must fit: frame limit
            // 0–240, sensitivity 0.1–10, volumes 0.0001–1.
            Slider S(float min, float max) => Add<Slider>(go, ("_minValue", min), ("_maxValue", max));
            var ui = Add<SettingUIManager>(go, ("QualityDropDown", Add<TMP_Dropdown>(go)), ("ResolutionDropDown", Add<TMP_Dropdown>(go)),
                ("FrameRateLimitSlider", S(0f, 240f)), ("FullscreenToggle", T()), ("MotionBlurToggle", T()), ("MouseInvertYToggle", T()),
                ("AutoDespawnFireworksToggle", T()), ("EnableExplosionPhysicsForcesToggle", T()), ("EnableIgnitionForcesToggle", T()),
                ("EnableCameraShakeToggle", T()), ("MouseSensitivitySlider", S(0.1f, 10f)), ("MasterAudioMixer", mixer),
                ("MasterVolumeSlider", S(0.0001f, 1f)), ("AmbientVolumeSlider", S(0.0001f, 1f)));
            // Activated last, after every reference is wired, so the screen reads stored settings
            // with all its controls present.
            go.SetActive(true);
            return ui;
        }

        private static (GameObject Player, Transform Camera) BuildPlayer(bool withPlayer, Vector3 position)
        {
            var ground = Build("Ground");
            // The 1-unit-thick ground is centred 1.5 below the player, so its top is 1 below the
            // given position.
            ground.transform.position = position - new Vector3(0f, 1.5f, 0f);
            Add<BoxCollider>(ground, ("size", new Vector3(10f, 1f, 10f)));
            ground.SetActive(true);
            var go = Build("Player");
            go.transform.position = position;
            var cameraObject = Build("Camera", go.transform);
            var camera = Add<Camera>(cameraObject);
            cameraObject.SetActive(true);
            var characterController = Add<CharacterController>(go);
            var controller = Add<FirstPersonController>(go, ("_cameraTransform", cameraObject.transform));
            Add<InputFpControllerBridge>(go, ("_fpsController", controller), ("_characterController", characterController));
            // Only the spawn and respawn tests add the Player component with its camera and
            // listener; the movement tests use just the controller and bridge.
            if (withPlayer) Add<Player>(go, ("_camera", camera), ("_audioListener", Add<AudioListener>(go)));
            go.SetActive(true);
            // A frame after activation lets the controller and bridge start before input is sent.
            Engine.RunFrames(1);
            return (go, cameraObject.transform);
        }

        private static void Look(Vector2 delta)
        {
            // Gives one frame of look input and then zero. The two extra frames let the turn
            // settle, so each call turns the player by exactly one input's worth.
            Keyboard.Set("Player/Look", delta);
            Engine.RunFrames(1);
            Keyboard.Set("Player/Look", Vector2.zero);
            Engine.RunFrames(2);
        }

        // Presses every probed action for a frame and lists what the InputManager heard.
        private static string Probe(InputManager input)
        {
            var heard = new List<string>();
            input.OnFlashlightToggled.AddListener(() => heard.Add("Flashlight"));
            input.OnHideUITriggered.AddListener(() => heard.Add("HUD"));
            input.OnConsoleToggled += () => heard.Add("Console");
            input.OnInventoryButtonTriggered += () => heard.Add("Inventory");
            input.OnToolMenuButtonTriggered += up => heard.Add(up ? "ToolMenuUp" : "ToolMenuDown");
            // All buttons are pressed in the same frame. Which ones raise events depends only on
            // the current context and UI mode.
            foreach (var action in new[] { "Player/Flashlight", "UI/HideHUD", "UI/Console", "Player/Inventory", "Player/ToolMenu" }) Keyboard.Press(action);
            Keyboard.Set("Player/Movement", new Vector2(0f, 1f));
            Keyboard.Set("Player/Look", new Vector2(1f, 0f));
            Engine.RunFrames(1);
            // Movement and Look count as heard when their values are non-zero after the frame.
            if (input.Movement != Vector2.zero) heard.Add("Movement");
            if (input.LookDelta != Vector2.zero) heard.Add("Look");
            // Releasing the tool menu is what makes the event fire with up set to true, giving
            // ToolMenuUp on the second frame.
            Keyboard.Release("Player/ToolMenu");
            Engine.RunFrames(1);
            return string.Join(",", heard);
        }
    }
}
