/*
 * Runs the player's tool holder through simulated frames and input to check each tool from input
 * to result. Player builds the input, audio, Enviro and fireworks managers, then the camera rig
 * and every tool. It wires tooltip and messenger listeners into the shared _shown and _sent
 * collections, which the tests read back. Each test must call Player first, because every helper
 * and field depends on the objects it creates. Tests then place objects with Cube, Body or FuseAt,
 * aim with Look, act through Keyboard, Tap, Modifier or Select, and advance time with Engine
 * before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using cakeslice;
using DarkTonic.MasterAudio;
using Enviro;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Fireworks.Parts;
using FireworksMania.Input;
using FireworksMania.Interactions;
using FireworksMania.Interactions.Tools;
using FireworksMania.Persistance;
using FireworksMania.Props;
using FireworksMania.ScriptableObjects;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Item = FireworksMania.Common.MessengerEventToolMenuItemSelected.ToolMenuItemType;
using Messenger = FireworksMania.Core.Messaging.Messenger;

namespace FireworksMania.Tests
{
    public class ToolsTests : GameTest
    {
        /// <summary>
        /// An empty BaseTool subclass that fills slot 0 of _tools, the slot that the PhysicsTool
        /// menu item is expected to select.
        /// </summary>
        public class PhysicsTool : BaseTool { }

        /// <summary>
        /// Names of the tooltips currently shown: a name is added on OnTooltipShown and removed on
        /// OnTooltipHidden, so after a hide it is gone even if it was shown twice.
        /// </summary>
        private readonly HashSet<string> _shown = new HashSet<string>();
        /// <summary>
        /// Every event of the four messenger types that Player listens for, in arrival order; Sent
        /// filters it by type, so Last() is the most recent one.
        /// </summary>
        private readonly List<object> _sent = new List<object>();
        private Camera _cam;
        private Transform _player, _tip, _arm, _hold;
        private OutlineEffect _outline;
        private FireworksManager _fireworksManager;
        private ToolsManager _toolsManager;
        /// <summary>
        /// Slot order is 0 physics, 1 ignite, 2 fuse, 3 eraser, 4 day-night; the selection theory
        /// and every Holding call rely on these indexes.
        /// </summary>
        private BaseTool[] _tools;
        private UseTool _use;
        private PickUpTool _pick;
        private SpawnTool _spawn;
        private FlashlightTool _flash;
        private Light _light;
        private TorchTool _torch;
        private ParticleSystem _torchFx;
        private TMP_Text _fuseText, _timeText;
        private LineRenderer _fuseLine;
        private ObjectPickup _pickup;

        // The player prefab's tool holder, with the scene's InputManager, audio, Enviro and FireworksManager.
        private void Player()
        {
            var inputObject = Build("InputManager");
            Add<InputManager>(inputObject);
            inputObject.SetActive(true);
            var audio = Build("MasterAudio");
            Add<MasterAudioManager>(audio, ("_fallBackAudioListener", Add<AudioListener>(audio)));
            audio.SetActive(true);
            var env = Build("Enviro");
            Add<EnviroManager>(env);
            env.SetActive(true);
            var fireworksObject = Build("FireworksManager");
            Add<BlueprintManager>(fireworksObject, ("_spawnEffectPrefab", Engine.CreatePrefab("SpawnEffect")), ("_entityDefinitionDatabase", Asset<EntityDefinitionDatabase>()));
            _fireworksManager = Add<FireworksManager>(fireworksObject);
            fireworksObject.SetActive(true);
            // These are static events, so the handlers are added on every Player call and report
            // tooltips from any source into _shown.
            TooltipMetadata.OnTooltipShown += t => _shown.Add(t.name);
            TooltipMetadata.OnTooltipHidden += t => _shown.Remove(t.name);
            Listen<MessengerEventPlayerLookAtObject>(_sent);
            Listen<MessengerEventTooltipDynamic>(_sent);
            Listen<MessengerEventPlayerLockRotationRequest>(_sent);
            Listen<MessengerEventPickedUpObjectThrowingForceChanged>(_sent);

            // The camera child carries looking, highlighting, zoom and pickup, and the Tools
            // object under it carries every tool, so aiming the camera also aims the tools.
            var root = Build("Player");
            _player = root.transform;
            var camGo = Child("Camera", _player);
            _cam = Add<Camera>(camGo);
            _outline = Add<OutlineEffect>(camGo);
            Add<LookingAtGameObject>(camGo, ("_camera", _cam), ("_mask", 1));
            var highlighter = Add<ObjectHighlighter>(camGo, ("_outlineEffect", _outline));
            Add<ZoomTool>(camGo, ("_playerCamera", _cam));
            _hold = Child("Hold", camGo.transform, 1.5f).transform;
            // After a throw or a switch of tool, the pickup tests expect the object's layer to be
            // back to 0, whatever layer it held while carried.
            _pickup = Add<ObjectPickup>(camGo, ("_camera", _cam), ("_playerTransform", _player), ("_holdPosition", _hold), ("_holdLayerMask", 4));
            var holder = Child("Tools", camGo.transform, 0.3f);
            Add<ToolsBobbing>(holder, ("_playerTransform", _player));
            // Creates a tool object directly under the Tools holder, which is the transform
            // ToolsBobbing moves and ToolsManager sits on.
            GameObject T(string name) => Child(name, holder.transform);
            // One material shared by the fuse types, the laser beam, the placement marker and the
            // spawn placeholder effect.
            var mat = new Material((Shader)null);

            var igniteObject = T("IgniteTool");
            var torch = Child("Torch", igniteObject.transform);
            _torchFx = Add<ParticleSystem>(Child("Flame", torch.transform));
            _torch = Add<TorchTool>(torch, ("_torchEffect", _torchFx), ("_torchIgnitionPoint", Child("Point", torch.transform, 0.2f).transform),
                ("_torchBeginSound", "TorchBegin"), ("_torchOnSound", "TorchOn"), ("_torchEndSound", "TorchEnd"));
            var ignite = Add<IgniteTool>(igniteObject, ("_activeTorchTool", _torch), ("_objectHighlighter", highlighter), ("IgniteToolTip", Tip("Ignite")));

            var fuseObject = T("FuseTool");
            _fuseText = Add<TextMeshPro>(Child("Text", fuseObject.transform));
            _tip = Child("Tip", fuseObject.transform, 0.1f).transform;
            _fuseLine = Add<LineRenderer>(fuseObject);
            var strip = Engine.CreatePrefab("FuseConnection");
            // Fuse types are listed Slow first, so the type text starts as "Slow (2 m/s)" until
            // the modifier steps it.
            FuseConnectionMetadata Type(string n, float rate) => Asset<FuseConnectionMetadata>(("_typeName", n), ("_burnRateInMeterPerSecond", rate), ("_material", mat));
            var fuse = Add<FuseConnectionTool>(fuseObject, ("_fuseTypeText", _fuseText), ("_fuseConnectionStripSound", "Strip"), ("_fuseTypeSelectedSound", "FuseType"),
                ("_fuseConnectionPointAtTool", _tip), ("_objectHighlighter", highlighter), ("_fuseConnectionPrefab", Add<FuseConnection>(strip)),
                ("_fuseConnectionTypes", new[] { Type("Slow", 2f), Type("Fast", 8f) }), ("_fuseToToolLineRenderer", _fuseLine),
                ("_toolTipRenderer", Add<MeshRenderer>(_tip.gameObject)), ("BeginConnectFuseTooltip", Tip("Begin")),
                ("CancelConnectFuseTooltip", Tip("Cancel")), ("DetachConnectedFusesToolTip", Tip("Detach")), ("SwitchFuseTypeToolTip", Tip("Switch")));

            var eraser = Add<EraserTool>(T("Eraser"), ("_objectHighlighter", highlighter), ("_eraserSound", "Erase"), ("RemoveObjectTooltip", Tip("Remove")));
            var dayNightObject = T("DayNight");
            _arm = Child("Arm", dayNightObject.transform).transform;
            _timeText = Add<TextMeshPro>(dayNightObject);
            var dayNight = Add<DayNightTimeTool>(dayNightObject, ("_watchArm", _arm), ("_text", _timeText), ("_speedModifySound", "Speed"), ("_modifyDayNightTimeToolTip", Tip("DayNight")));

            _use = Add<UseTool>(T("Use"), ("_objectHighlighter", highlighter), ("_tooltipUse", Tip("Use")));
            _pick = Add<PickUpTool>(T("PickUp"), ("_objectPickup", _pickup), ("_igniteTool", ignite), ("_tooltipIgnite", Tip("PickIgnite")),
                ("_tooltipThrow", Tip("Throw")), ("_tooltipPickup", Tip("PickUp")), ("_tooltipBeginRotate", Tip("BeginRotate")), ("_tooltipRotate", Tip("Rotate")));

            var spawnObject = T("Spawn");
            var beam = Add<Laserbeam>(Child("Beam", spawnObject.transform), ("_attachEffectPrefab", Engine.CreatePrefab("Attach")));
            beam.GetComponent<LineRenderer>().material = mat;
            Add<LaserPointer>(spawnObject, ("_laserbeam", beam), ("_placementMarker", Add<PlacementMarker>(Child("Marker", spawnObject.transform), ("_lineMaterial", mat))));
            _spawn = Add<SpawnTool>(spawnObject, ("_camera", _cam), ("_spawnPlaceholderEffectMaterial", mat), ("_defaultSpawnSound", "Spawn"),
                ("_freezeSpawnSound", "SpawnFrozen"), ("SpawnNormalToolTip", Tip("SpawnNormal")), ("SpawnFrozenToolTip", Tip("SpawnFrozen")));

            var flashlightObject = T("Flashlight");
            var lamp = Child("Lamp", flashlightObject.transform);
            _light = Add<Light>(lamp);
            var flashlight = Add<Flashlight>(lamp, ("_light", _light), ("_switchOnSound", "LightOn"), ("_switchOffSound", "LightOff"), ("_switch", Child("Switch", lamp.transform).transform));
            _flash = Add<FlashlightTool>(flashlightObject, ("_flashlight", flashlight), ("TurnOnToolTip", Tip("TurnOn")), ("TurnOffToolTip", Tip("TurnOff")));

            // Only these five tools are selectable by slot; Use, PickUp, Spawn and Flashlight are
            // handed to ToolsManager through their own fields instead.
            _tools = new BaseTool[] { Add<PhysicsTool>(T("Physics")), ignite, fuse, eraser, dayNight };
            _toolsManager = Add<ToolsManager>(holder, ("_useTool", _use), ("_pickUpTool", _pick), ("_spawnerTool", _spawn), ("_flashlightTool", _flash), ("_toolItems", _tools));
            root.SetActive(true);
            // One frame lets the new components start before any test aims, presses or asserts.
            Engine.RunFrames(1);
        }

        /// <summary>
        /// Filters the recorded events by type while keeping arrival order.
        /// </summary>
        private IEnumerable<T> Sent<T>() => _sent.OfType<T>();

        private static TooltipMetadata Tip(string name) => Asset<TooltipMetadata>(("name", name));

        /// <summary>
        /// A collider is added so the look check can hit the cube, and a renderer so it can be
        /// outlined; pass active false to add components before it starts.
        /// </summary>
        private static GameObject Cube(string name, Vector3 position, bool active = true)
        {
            var go = Build(name);
            go.AddComponent<BoxCollider>();
            go.AddComponent<MeshRenderer>();
            go.transform.position = position;
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// A box with a rigidbody at distance z straight ahead; the pickup tests use mass 5 at z 2
        /// as the case that can be picked up.
        /// </summary>
        private static Rigidbody Body(float z, float mass)
        {
            var go = Cube("Box", new Vector3(0f, 0f, z));
            return Add<Rigidbody>(go, ("mass", mass));
        }

        /// <summary>
        /// Aims the camera at the target's position, or leaves it facing backwards when target is
        /// null.
        /// </summary>
        private void Look(GameObject target)
        {
            // Facing Vector3.back for a frame turns away from every test object, which sits at
            // positive z, so the next aim is a real change of what is looked at.
            _cam.transform.rotation = Quaternion.LookRotation(Vector3.back);
            Engine.RunFrames(1);
            if (target == null) return;
            _cam.transform.rotation = Quaternion.LookRotation(target.transform.position - _cam.transform.position);
            Engine.RunFrames(1);
        }

        /// <summary>
        /// Each step is a press of value Sign(steps) for one frame and a release for one frame;
        /// Modifier(-2) gives two presses of -1 over four frames, and 0 does nothing.
        /// </summary>
        private static void Modifier(int steps)
        {
            for (var i = 0; i < System.Math.Abs(steps); i++)
            {
                Keyboard.Set("Player/Modifier", (float)System.Math.Sign(steps));
                Engine.RunFrames(1);
                Keyboard.Set("Player/Modifier", 0f);
                Engine.RunFrames(1);
            }
        }

        private static void Select(Item type)
        {
            // Selects through a real ToolMenuItem, so the selection goes through the same path as
            // the in-game menu.
            Add<ToolMenuItem>(new GameObject("MenuItem"), ("_toolMenuItemType", type)).Select();
            Engine.RunFrames(1);
        }

        private static bool Played(string group) => MasterAudio.Played.Exists(p => p.Group == group);

        /// <summary>
        /// True when only the tool at index slot is active; Holding(2) needs just the fuse tool on,
        /// and Holding(-1) needs every slot tool off because no index equals -1.
        /// </summary>
        private bool Holding(int slot) => _tools.Select((t, i) => t.gameObject.activeSelf == (i == slot)).All(x => x);

        /// <summary>
        /// Each menu item type maps to its slot index, and None maps to -1, meaning no slot tool
        /// stays active.
        /// </summary>
        [Theory]
        [InlineData((int)Item.PhysicsTool, 0)]
        [InlineData((int)Item.IgniteTool, 1)]
        [InlineData((int)Item.FuseConnectionTool, 2)]
        [InlineData((int)Item.EraserTool, 3)]
        [InlineData((int)Item.DayNightTimeTool, 4)]
        [InlineData((int)Item.None, -1)]
        public void ToolMenuItemSelectsItsToolAndKeepsUseAndPickUpOn(int type, int slot)
        {
            Player();
            // Starting from the ignite tool makes every case switch away from an active tool, and
            // the IgniteTool case reselects the one already held.
            Select(Item.IgniteTool);
            Select((Item)type);
            Assert.True(Holding(slot));
            Assert.True(_use.gameObject.activeSelf && _pick.gameObject.activeSelf);
            // Log is expected to hold no errors or exceptions from any of the switches.
            Assert.DoesNotContain(Log, l => l.Type == LogType.Exception || l.Type == LogType.Error);
        }

        [Fact]
        public void FlashlightInputTogglesTheLightWithSoundsAndTooltipsOnlyInGamePlay()
        {
            Player();
            // TurnOn shows before any input, so the tool shows its tooltip as soon as it starts.
            Assert.Contains("TurnOn", _shown);
            Tap("Player/Flashlight");
            Assert.True(_light.enabled && Played("LightOn"));
            // Equal against a one-element array means TurnOn was hidden and TurnOff is the only
            // tooltip shown.
            Assert.Equal(new[] { "TurnOff" }, _shown);
            Tap("Player/Flashlight");
            Assert.False(_light.enabled);
            Assert.True(Played("LightOff"));
            // Switching to the GameMenu context is expected to disable the tool and hide its
            // tooltip, and the tap after it must leave the light off.
            InputManager.Instance.SetContext(InputContext.GameMenu);
            Assert.False(_flash.enabled);
            Assert.Empty(_shown);
            Tap("Player/Flashlight");
            Assert.False(_light.enabled);
            InputManager.Instance.SetContext(InputContext.GamePlay);
            Assert.True(_flash.enabled);
        }

        /// <summary>
        /// A near cube at z and a far one at z + 2: on layer 0 the near one wins; on layer 9 it is
        /// outside mask 1, which holds only layer 0, so the far one is seen; at z 11 the cubes lie
        /// beyond reach and null is sent.
        /// </summary>
        [Theory]
        [InlineData(3f, 0, "Near")]
        [InlineData(3f, 9, "Far")]
        [InlineData(11f, 0, null)]
        public void LookingAtSendsTheNearestColliderWithinReachAndMask(float z, int layer, string seen)
        {
            Player();
            Cube("Far", new Vector3(0f, 0f, z + 2f));
            Cube("Near", new Vector3(0f, 0f, z)).layer = layer;
            Engine.RunFrames(2);
            // The null-conditional turns a last event with no object into a null name, which
            // matches the out-of-reach case.
            Assert.Equal(seen, Sent<MessengerEventPlayerLookAtObject>().Last().GameObject?.name);
        }

        [Fact]
        public void HoldingPrimaryWithTheIgniteToolLightsTheTorchAndLaunchesAPropaneTank()
        {
            Player();
            Select(Item.IgniteTool);
            // Created inactive so that Thruster, ExplosionBehavior and PropaneTankBehavior only
            // start after all of them are added and their fields are set.
            var tank = Cube("Tank", new Vector3(0f, 0f, 2.5f), false);
            var rb = Add<Rigidbody>(tank);
            var thruster = Add<Thruster>(tank, ("_thrustTime", 0.2f));
            var explosion = Add<ExplosionBehavior>(tank, ("_duration", 0.2f), ("_explosionSound", "Boom"));
            Add<PropaneTankBehavior>(tank, ("_ignitionThreshold", 10f), ("_igitionPosition", tank.transform), ("_model", Child("Model", tank.transform)),
                ("_thruster", thruster), ("_explosion", explosion));
            tank.SetActive(true);
            Look(tank);
            // The ignite tool outlines the tank in white, and it is the single outline present.
            Assert.Equal((int)ObjectHighlighter.HighlightColor.White, Assert.Single(_outline.Outlines).color);
            Assert.Contains("Ignite", _shown);
            Keyboard.Press("Player/PrimaryAction");
            Engine.RunFrames(1);
            Assert.True(_torch.IsTurnedOn && _torchFx.isPlaying && Played("TorchBegin") && Played("TorchOn"));
            // Holding primary keeps the torch on the tank until the thruster starts, waiting up to
            // one simulated second.
            Assert.True(Engine.RunUntil(() => thruster.IsThrusting, 1f));
            Engine.RunFrames(2);
            Assert.True(rb.velocity.y > 0f);
            // The torch's ignition point must reach the tank's z of 2.5, to two decimals.
            Assert.Equal(2.5f, _torch.transform.Find("Point").position.z, 2);
            // Unity's equality makes a destroyed object compare equal to null, so this waits up to
            // two seconds for the explosion to remove the tank.
            Assert.True(Engine.RunUntil(() => tank == null, 2f));
            Assert.True(Played("Boom"));
            Keyboard.Release("Player/PrimaryAction");
            Engine.RunFrames(1);
            Assert.False(_torch.IsTurnedOn || _torchFx.isPlaying);
            Assert.True(Played("TorchEnd") && MasterAudio.Stopped.Exists(p => p.Group == "TorchOn"));
        }

        /// <summary>
        /// Builds a fuse at (x, 0, 4) with a child point that carries a collider, a renderer and a
        /// FuseConnectionPoint, and returns the fuse and that point.
        /// </summary>
        private (Fuse, GameObject) FuseAt(float x)
        {
            var go = Build("Fuse");
            go.transform.position = new Vector3(x, 0f, 4f);
            var fuse = Add<Fuse>(go, ("_fuseTime", 5f));
            var point = Child("Point", go.transform);
            point.AddComponent<BoxCollider>();
            point.AddComponent<MeshRenderer>();
            point.AddComponent<FuseConnectionPoint>();
            go.SetActive(true);
            return (fuse, point);
        }

        /// <summary>
        /// Connections are looked up under the FireworksManager, where the tests expect the tool to
        /// place every connection it makes.
        /// </summary>
        private FuseConnection[] Connections() => _fireworksManager.GetComponentsInChildren<FuseConnection>();

        [Fact]
        public void PressingFuseAThenFuseBConnectsThemOnceAndTheFlameRunsAtTheTypesRate()
        {
            Player();
            Select(Item.FuseConnectionTool);
            var (a, pa) = FuseAt(-1f);
            var (b, pb) = FuseAt(1f);
            // With no modifier input, the text shows the first type, Slow, and its rate.
            Assert.Equal("Slow (2 m/s)", _fuseText.text);
            // Three modifier steps must end on Fast, the second type, with the FuseType sound.
            Modifier(3);
            Assert.Equal("Fast (8 m/s)", _fuseText.text);
            Assert.True(Played("FuseType"));
            Look(pa);
            Tap("Player/PrimaryAction");
            Assert.True(_fuseLine.enabled && Played("Strip"));
            Look(pb);
            // Pressing on A and then on B makes one connection from A to B; B then stays the
            // active source, so the line runs from B's point to the tool tip.
            Tap("Player/PrimaryAction");
            var connection = Assert.Single(Connections());
            Assert.True(connection.FuseA == a && connection.FuseB == b);
            Assert.Equal(pb.transform.position, _fuseLine.GetPosition(0));
            Assert.Equal(_tip.position, _fuseLine.GetPosition(1));
            // Pressing on A again must not add a second A to B connection.
            Look(pa);
            Tap("Player/PrimaryAction");
            Assert.Single(Connections());
            // The fuses are 2 m apart, from x -1 to x 1, so at the Fast rate of 8 m/s the flame
            // needs 0.25 s; B must still be unlit at 0.2 s and lit by 0.3 s.
            a.IgniteInstant();
            Engine.RunSeconds(0.2f);
            Assert.False(b.IsIgnited);
            Engine.RunSeconds(0.1f);
            Assert.True(b.IsIgnited);
        }

        [Fact]
        public void SecondaryActionClearsTheSelectionThenRemovesConnectionsAndBurningFusesAreRefused()
        {
            Player();
            Select(Item.FuseConnectionTool);
            var (_, pa) = FuseAt(-1f);
            var (_, pb) = FuseAt(1f);
            var (c, pc) = FuseAt(3f);
            Look(pa);
            Tap("Player/PrimaryAction");
            Look(pb);
            Tap("Player/PrimaryAction");
            // The first secondary press only clears the active source and hides the line, leaving
            // the connection in place.
            Tap("Player/SecondaryAction");
            Assert.False(_fuseLine.enabled || pb.GetComponent<FuseConnectionPoint>().IsActiveSource);
            Assert.Single(Connections());
            // The second press, still aimed at B, removes the connection.
            Tap("Player/SecondaryAction");
            Assert.Empty(Connections());
            // A fuse already burning is refused as a source, so pressing on it leaves the line
            // hidden.
            c.IgniteInstant();
            Look(pc);
            Tap("Player/PrimaryAction");
            Assert.False(_fuseLine.enabled);
        }

        [Fact]
        public void EraserMarksErasablesRedAndRemovesThemWithItsSound()
        {
            Player();
            Select(Item.EraserTool);
            var plain = Cube("Plain", new Vector3(2f, 0f, 3f));
            var box = Cube("Box", new Vector3(0f, 0f, 3f));
            box.AddComponent<ErasableBehavior>();
            Look(box);
            // Erasables get a red outline, and a cube without ErasableBehavior gets none.
            Assert.Equal((int)ObjectHighlighter.HighlightColor.Red, Assert.Single(_outline.Outlines).color);
            Look(plain);
            Assert.Empty(_outline.Outlines);
            // Primary on the plain cube must leave it in place.
            Tap("Player/PrimaryAction");
            Assert.True(plain != null);
            Look(box);
            Tap("Player/PrimaryAction");
            Assert.True(box == null && Played("Erase"));
        }

        /// <summary>
        /// Each case gives modifier steps, the expected cycle length in minutes, and the watch
        /// arm's z angle; a cycle of 0 means the simulation is expected to stop.
        /// </summary>
        [Theory]
        [InlineData(1, 30f, -60f)]
        [InlineData(-2, 0f, -120f)]
        [InlineData(8, 0.2f, 90f)]
        public void ModifierStepsTheDayNightSpeedAndTurnsTheWatchArm(int steps, float cycle, float arm)
        {
            Player();
            Select(Item.DayNightTimeTool);
            var time = EnviroManager.instance.Time;
            // Setting 7.5 hours must show as "07:30" on the tool's text.
            time.SetTimeOfDay(7.5f);
            Engine.RunFrames(1);
            Assert.Equal("07:30", _timeText.text);
            Modifier(steps);
            Engine.RunSeconds(0.3f);
            Assert.Equal(cycle != 0f, time.Settings.simulate);
            // When simulation stops, the cycle length is expected to stay at 120 minutes, so a
            // cycle of 0 is checked against 120.
            Assert.Equal(cycle == 0f ? 120f : cycle, time.Settings.cycleLengthInMinutes);
            // The arm's local rotation must be within 0.1 degrees of the expected z angle.
            Assert.True(Quaternion.Angle(_arm.localRotation, Quaternion.Euler(0f, 0f, arm)) < 0.1f);
            Assert.True(Played("Speed"));
        }

        [Fact]
        public void InteractPicksUpRotatesAndThrowsALightObjectAndRestoresItsRigidbody()
        {
            Player();
            // At start no slot tool is held.
            Assert.True(Holding(-1));
            Select(Item.EraserTool);
            var rb = Body(2f, 5f);
            rb.gameObject.AddComponent<Fuse>();
            Look(rb.gameObject);
            Assert.Contains(Sent<MessengerEventTooltipDynamic>(), t => t.Tooltip.name == "PickUp" && t.Enabled);
            Tap("Player/Interact");
            Engine.RunFrames(3);
            Assert.True(_pickup.IsHoldingObject && rb.isKinematic && !rb.useGravity);
            Assert.Equal(_hold.position, rb.position);
            // While carrying, slot 1, the ignite tool, is held instead of the eraser that was
            // selected.
            Assert.True(Holding(1));
            // Holding interact while moving the rotate axis turns the object 10 to 20 degrees from
            // the camera over five frames and asks for the player's rotation to be locked; release
            // lifts the lock.
            Keyboard.Press("Player/Interact");
            Keyboard.Set("Player/RotateAxis", new Vector2(50f, 0f));
            Engine.RunFrames(5);
            Assert.True(Sent<MessengerEventPlayerLockRotationRequest>().Last().LockRotation);
            Assert.InRange(Quaternion.Angle(rb.rotation, _cam.transform.rotation), 10f, 20f);
            Keyboard.Release("Player/Interact");
            Engine.RunFrames(1);
            Assert.False(Sent<MessengerEventPlayerLockRotationRequest>().Last().LockRotation);
            Keyboard.Press("Player/SecondaryAction");
            Engine.RunFrames(10);
            // After ten frames of holding secondary, the relative throwing force must be 15 / 80,
            // or 0.1875, to two decimals.
            Assert.Equal(15f / 80f, Sent<MessengerEventPickedUpObjectThrowingForceChanged>().Last().RelativeThrowingForce, 2);
            Keyboard.Release("Player/SecondaryAction");
            Engine.RunFrames(1);
            Assert.False(_pickup.IsHoldingObject || rb.isKinematic);
            Assert.True(rb.useGravity && rb.velocity.z > 0f && rb.gameObject.layer == 0);
            // After the throw the rigidbody is back to dynamic with gravity, moves forward, and
            // the eraser in slot 3 is held again.
            Assert.True(Holding(3));
        }

        /// <summary>
        /// Mass 25 at z 2 is too heavy, mass 5 at z 6 is too far, and a UseableBehavior or
        /// IgnorePickUpBehavior blocks an otherwise valid body.
        /// </summary>
        [Theory]
        [InlineData(25f, 2f, null)]
        [InlineData(5f, 6f, null)]
        [InlineData(5f, 2f, typeof(UseableBehavior))]
        [InlineData(5f, 2f, typeof(IgnorePickUpBehavior))]
        public void TooHeavyTooFarUseableOrIgnoredObjectsAreNotPickedUp(float mass, float z, System.Type marker)
        {
            Player();
            var rb = Body(z, mass);
            if (marker != null) rb.gameObject.AddComponent(marker);
            Look(rb.gameObject);
            Tap("Player/Interact");
            Engine.RunFrames(3);
            Assert.False(_pickup.IsHoldingObject);
            Assert.DoesNotContain(Sent<MessengerEventTooltipDynamic>(), t => t.Tooltip.name == "PickUp" && t.Enabled);
        }

        [Fact]
        public void SelectingAnotherToolLetsGoOfTheHeldObjectAndRestoresItsRigidbody()
        {
            Player();
            var rb = Body(2f, 5f);
            Look(rb.gameObject);
            Tap("Player/Interact");
            Engine.RunFrames(3);
            Select(Item.EraserTool);
            // Switching tool while carrying must drop the object and clear kinematic, frozen
            // rotation and the hold layer.
            Assert.False(_pickup.IsHoldingObject || rb.isKinematic || rb.freezeRotation);
            Assert.True(rb.useGravity && rb.gameObject.layer == 0);
        }

        [Fact]
        public void AnInventoryItemPutsItsPlaceholderOnTheSpawnToolAndPrimaryAndSecondarySpawnCopies()
        {
            Player();
            Select(Item.IgniteTool);
            var prefab = Engine.CreatePrefab("Rocket");
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<BoxCollider>();
            // Broadcasting this event with a definition whose prefab is Rocket switches to the
            // spawn tool.
            Messenger.Broadcast(new MessengerEventSpawnToolActivate(Asset<BaseEntityDefinition>(("_prefabGameObject", prefab))));
            Engine.RunFrames(2);
            // The spawn tool is active while every slot tool, Use and PickUp are off.
            Assert.True(_spawn.gameObject.activeSelf && Holding(-1) && !_use.gameObject.activeSelf && !_pick.gameObject.activeSelf);
            var placeholder = GameObject.Find("Rocket(Clone) - SpawnPlaceholder");
            // The placeholder sits two units along the spawn tool's forward direction.
            Assert.Equal(_spawn.transform.position + _spawn.transform.forward * 2f, placeholder.transform.position);
            Assert.True(_spawn.GetComponentInChildren<Laserbeam>().GetComponent<LineRenderer>().enabled);
            Assert.True(_spawn.GetComponentInChildren<PlacementMarker>().HaveTarget);
            Tap("Player/PrimaryAction");
            Tap("Player/SecondaryAction");
            var spawned = _fireworksManager.GetComponentsInChildren<Rigidbody>();
            Assert.Equal(new[] { false, true }, spawned.Select(r => r.isKinematic));
            Assert.True(Played("Spawn") && Played("SpawnFrozen"));
            // Selecting a slot tool again must remove the placeholder, hide the spawn tool and
            // bring Use back.
            Select(Item.IgniteTool);
            Assert.True(placeholder == null && !_spawn.gameObject.activeSelf && _use.gameObject.activeSelf);
        }

        [Fact]
        public void LookingAtAUseableShowsItsTextAndInteractBeginsAndEndsItsUse()
        {
            Player();
            var door = Cube("Door", new Vector3(0f, 0f, 3f), false);
            var useable = Add<UseableBehavior>(door, ("_customText", "Open door"));
            door.SetActive(true);
            Look(door);
            // The Use tooltip carries the useable's custom text.
            Assert.Contains(Sent<MessengerEventTooltipDynamic>(), t => t.Tooltip.name == "Use" && t.Enabled && t.CustomText == "Open door");
            Keyboard.Press("Player/Interact");
            Engine.RunFrames(2);
            Assert.True(useable.IsInUse);
            Keyboard.Release("Player/Interact");
            Engine.RunFrames(1);
            Assert.False(useable.IsInUse);
            // Looking away must send a disabled Use tooltip as the most recent one.
            Look(null);
            Assert.False(Sent<MessengerEventTooltipDynamic>().Last(t => t.Tooltip.name == "Use").Enabled);
        }

        [Fact]
        public void ThirdActionZoomsTowardsFifteenAndReleasingReturns()
        {
            Player();
            Keyboard.Press("Player/ThirdAction");
            Engine.RunFrames(3);
            // After three frames the field of view is partway down, between 16 and 40; within one
            // second it settles at 15, and two seconds after release it is back at 60.
            Assert.InRange(_cam.fieldOfView, 16f, 40f);
            Engine.RunSeconds(1f);
            Assert.InRange(_cam.fieldOfView, 15f, 15.1f);
            Keyboard.Release("Player/ThirdAction");
            Engine.RunSeconds(2f);
            Assert.Equal(60f, _cam.fieldOfView, 1);
        }

        [Fact]
        public void ToolsBobWhileThePlayerMovesAndSettleWhenItStops()
        {
            Player();
            var tools = _toolsManager.transform;
            var rest = tools.localPosition;
            var most = 0f;
            // Moves the player 0.1 per frame for 50 frames, 5 units in all, recording the largest
            // offset of the tools from where they rest.
            for (var i = 0; i < 50; i++)
            {
                _player.position += new Vector3(0f, 0f, 0.1f);
                Engine.RunFrames(1);
                most = Mathf.Max(most, (tools.localPosition - rest).magnitude);
            }
            Assert.True(most > 0.02f);
            // Two seconds without movement must bring the tools back within 0.001 of where they
            // rest.
            Engine.RunSeconds(2f);
            Assert.True((tools.localPosition - rest).magnitude < 0.001f);
        }
    }
}
