/*
 * Drives fireworks, fire and prop behaviours through the simulated engine and checks their timed
 * results. Manager builds a FireworksManager together with its BlueprintManager. Fire attaches a
 * FireBehavior with a particle effect and a disabled ambient sound. Activate switches an object on
 * and runs frames so its startup code executes. Each test builds inactive objects with their
 * serialized fields set, activates them, advances time with RunFrames, RunSeconds or RunUntil, and
 * then asserts positions, velocities, counts, played or stopped sounds, and destruction.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DestroyIt;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Persistance;
using FireworksMania.Props;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using UnityEngine;
using Xunit;
using Legacy = FireworksMania.Core.Common;

namespace FireworksMania.Tests
{
    public partial class FireworksPropsAndUITests : GameTest
    {
        /// <summary>
        /// Running at least one frame after activation lets Awake, OnEnable and Start run before
        /// the caller asserts; PlayerUI asks for ten frames.
        /// </summary>
        private static void Activate(GameObject go, int frames = 1)
        {
            go.SetActive(true);
            Engine.RunFrames(frames);
        }

        /// <summary>
        /// Both components sit on one inactive object so their fields are set before activation.
        /// The BlueprintManager gets a spawn-effect prefab and an empty EntityDefinitionDatabase
        /// asset.
        /// </summary>
        private static FireworksManager Manager()
        {
            var go = Build("FireworksManager");
            Add<BlueprintManager>(go, ("_spawnEffectPrefab", Engine.CreatePrefab("SpawnEffect")), ("_entityDefinitionDatabase", Asset<EntityDefinitionDatabase>()));
            var manager = Add<FireworksManager>(go);
            Activate(go);
            return manager;
        }

        /// <summary>
        /// The particle effect is built as an inactive child of go, using the given start lifetime,
        /// and the AmbientSound in the Fire group is added disabled. go itself is not activated
        /// here: callers either activate it or use it as the fire prefab of a FlammableBehavior.
        /// </summary>
        private static FireBehavior Fire(GameObject go, float lifetime = 0f)
        {
            var effect = Add<ParticleSystem>(Build("Effect", go.transform), ("_startLifetime", lifetime));
            Add<AmbientSound>(go, ("AmbientSoundGroup", "Fire")).enabled = false;
            return Add<FireBehavior>(go, ("_effect", effect));
        }

        [Fact]
        public void SpawnAndClearFireworks()
        {
            var manager = Manager();
            var prefab = Engine.CreatePrefab("Rocket");
            var animated = manager.Spawn(prefab, new Vector3(1, 2, 3), Quaternion.identity);
            var still = manager.Spawn(prefab, Vector3.zero, Quaternion.identity, false);
            Engine.RunFrames(3);
            Assert.True(animated.transform.parent == manager.transform && animated.transform.position == new Vector3(1, 2, 3));
            // A default spawn starts at a scale other than one and grows to full scale within 0.3
            // seconds; passing false places the firework at full scale at once.
            Assert.True(animated.transform.localScale != Vector3.one && still.transform.localScale == Vector3.one);
            Engine.RunSeconds(0.3f);
            Assert.Equal(Vector3.one, animated.transform.localScale);
            manager.ClearFireworks();
            // One frame is run before counting children because destroyed objects stay in the
            // hierarchy until the frame ends.
            Engine.RunFrames(1);
            Assert.Equal(0, manager.transform.childCount);
        }

        [Theory]
        [InlineData(true, 0.02f, 5, 6)]
        [InlineData(true, 0.1f, 0, 5)]
        [InlineData(false, 0.02f, 0, 1)]
        public void QueuedForcesAreSummedAndApplied(bool enabled, float deltaTime, int litFirst, int litNext)
        {
            Manager();
            // This fuse is destroyed before a force aimed at it is queued, and at the end it must
            // still not report ignited.
            var gone = new GameObject("Gone").AddComponent<Fuse>();
            Object.Destroy(gone.gameObject);
            Engine.RunFrames(1);
            var body = new GameObject("Box").AddComponent<Rigidbody>();
            body.transform.position = new Vector3(0, 0, 2);
            Messenger.Broadcast(new MessengerEventApplyExplosionForce(body, 10f, Vector3.zero, 10f, 1f, ForceMode.Impulse));
            Legacy.Messenger.Broadcast("ApplyExplosionForce", new Legacy.MessengerEventApplyExplosionForce(body, 20f, Vector3.zero, 10f, 1f, ForceMode.Impulse));
            // Each of the six fuses gets 6 from the current messenger and 4 from the legacy one,
            // which together equal its threshold of 10.
            var fuses = Enumerable.Range(0, 6).Select(i => Add<Fuse>(new GameObject("Fuse"), ("_ignitionThreshold", 10f))).ToArray();
            foreach (var fuse in fuses)
            {
                Messenger.Broadcast(new MessengerEventApplyIgnitableForce(fuse, 6f));
                Legacy.Messenger.Broadcast("ApplyIgnitableForce", new Legacy.MessengerEventApplyIgnitableForce(fuse, 4f));
            }
            Messenger.Broadcast(new MessengerEventApplyIgnitableForce(gone, 10f));
            // Nothing is applied at broadcast time; the queued forces wait for the next frame.
            Assert.Equal(Vector3.zero, body.velocity);
            (CoreSettings.EnableExplosionPhysicsForces, CoreSettings.EnableIgnitionForces, Engine.DeltaTime) = (enabled, enabled, deltaTime);
            // Only this first frame uses the row's switches and delta time; both are restored to
            // the defaults before the second frame.
            Engine.RunFrames(1);
            (CoreSettings.EnableExplosionPhysicsForces, CoreSettings.EnableIgnitionForces, Engine.DeltaTime) = (true, true, 0.02f);
            // The rows expect these lit counts. At 0.02 s, five fuses light in the first frame and
            // the sixth in the next. At 0.1 s, none light first and five light after. With forces
            // disabled, none light first and one lights after. The box's speed rounds to 24 from
            // the two queued impulses of 10 and 20, or stays 0 when disabled.
            Assert.Equal((litFirst, enabled ? 24f : 0f), (fuses.Count(f => f.IsIgnited), Mathf.Round(body.velocity.magnitude)));
            Engine.RunFrames(1);
            Assert.Equal((litNext, enabled ? 24f : 0f), (fuses.Count(f => f.IsIgnited), Mathf.Round(body.velocity.magnitude)));
            Assert.False(gone.IsIgnited);
        }

        [Fact]
        public void LitFireworkThrustsExplodesAndTheRespawnerReplacesItAfterTwoSeconds()
        {
            // Audio is built so that the Boom explosion sound is recorded in MasterAudio.Played.
            Audio();
            var manager = Manager();
            var prefab = Engine.CreatePrefab("Rocket");
            Add<Rigidbody>(prefab);
            Add<Thruster>(Child("Thruster", prefab.transform), ("_thrustTime", 0.2f));
            Add<ExplosionBehavior>(Child("Explosion", prefab.transform), ("_duration", 0.3f), ("_explosionSound", "Boom"));
            Add<BaseFireworkBehavior>(prefab, ("_fuse", Add<Fuse>(prefab, ("_fuseTime", 0.1f))));
            // The crate sits one unit from the respawn point, so the explosion is expected to push
            // it.
            var crate = Child("Crate").AddComponent<Rigidbody>();
            crate.gameObject.AddComponent<BoxCollider>();
            crate.transform.position = new Vector3(6, 0, 5);
            var go = Build("Respawner");
            go.transform.position = new Vector3(5, 0, 5);
            var effect = Child("Effect", go.transform);
            Add<FireworkRespawner>(go, ("_fireworkToRespawn", Asset<FireworkEntityDefinition>(("_prefabGameObject", prefab))), ("_spawnEffect", effect));
            Activate(go);
            // On activation the respawner spawns the first firework under the manager at its own
            // position, with its spawn effect still hidden.
            var first = manager.GetComponentInChildren<BaseFireworkBehavior>();
            Assert.True(first.transform.position == go.transform.position && !effect.activeSelf);
            // The expected timeline after instant ignition and the 0.1 s fuse: the thruster pushes
            // upward by 0.2 s, Boom plays within a further 0.3 s, the crate moves one frame later,
            // and the firework is destroyed within 0.4 s while the respawn effect is shown.
            first.Fuse.IgniteInstant();
            Engine.RunSeconds(0.2f);
            Assert.True(first.GetComponentInChildren<Thruster>().IsThrusting && first.GetComponent<Rigidbody>().velocity.y > 0f);
            Assert.True(Engine.RunUntil(() => MasterAudio.Played.Exists(p => p.Group == "Boom"), 0.3f));
            Engine.RunFrames(1);
            Assert.True(crate.velocity.magnitude > 0f && first != null);
            Assert.True(Engine.RunUntil(() => first == null, 0.4f) && effect.activeSelf);
            // The spot is still empty after another 1.9 s, and 0.2 s later a new firework exists
            // and the effect is hidden again, which brackets the two-second respawn delay.
            Engine.RunSeconds(1.9f);
            Assert.Null(manager.GetComponentInChildren<BaseFireworkBehavior>());
            Engine.RunSeconds(0.2f);
            Assert.True(manager.GetComponentInChildren<BaseFireworkBehavior>() != null && !effect.activeSelf);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FireBurnsWhatStaysInsideAndGoesOutAfterItsEffect(bool timeout)
        {
            var go = Build("Fire");
            var fire = Fire(go, 1f);
            Add<SphereCollider>(go, ("isTrigger", true), ("radius", 1f));
            // In the timeout row, FireTimeoutBehavior ends the fire at 1.4 s; in the other row,
            // ExtinguishFire(false) is called at 1.5 s.
            if (timeout) Add<FireTimeoutBehavior>(go, ("_timeOutInSeconds", 1.4f));
            go.SetActive(true);
            fire.IgniteFire();
            var effect = fire.GetComponentInChildren<ParticleSystem>();
            Assert.True(effect.isPlaying);
            Assert.Contains(MasterAudio.Played, p => p.Transform == go.transform && p.Follow);
            var crate = Build("Crate");
            var fuse = Add<Fuse>(crate, ("_ignitionThreshold", 40f));
            var destructible = Add<DestructibleBehavior>(crate, ("_health", 150f));
            Add<FlammableBehavior>(crate, ("_flammableThreshold", 50f), ("_firePrefab", Fire(Engine.CreatePrefab("SmallFire"))));
            Add<BoxCollider>(crate);
            Add<Rigidbody>(crate);
            crate.SetActive(true);
            // Inside the radius-1 trigger for one second, the crate loses 100 of its 150 health,
            // its fuse (threshold 40) ignites, and it gets its own fire (threshold 50).
            Engine.RunSeconds(1f);
            Assert.True(fuse.IsIgnited);
            Assert.Equal(50f, destructible.Health, 2);
            Assert.NotEmpty(crate.GetComponentsInChildren<FireBehavior>());
            // Moving the crate to x = 10 takes it out of the trigger, so its health must stay at
            // 50.
            crate.transform.position = new Vector3(10f, 0f, 0f);
            Engine.RunSeconds(0.5f);
            Assert.Equal(50f, destructible.Health, 2);
            if (!timeout) fire.ExtinguishFire(false);
            Engine.RunSeconds(0.8f);
            // On both paths the fire sound must still be playing 2.3 s after ignition and be
            // stopped by 2.7 s; only the timeout path destroys the fire object.
            Assert.DoesNotContain(MasterAudio.Stopped, s => s.Transform == go.transform);
            Engine.RunSeconds(0.4f);
            Assert.Contains(MasterAudio.Stopped, s => s.Transform == go.transform);
            Assert.Equal(timeout, go == null);
        }

        [Fact]
        public void FlammableLightsFiresByHeatAndPoolsThemWhenCool()
        {
            var go = Build("Shed");
            var spots = Enumerable.Range(0, 4).Select(i => Child("Spot", go.transform).transform).ToArray();
            var flammable = Add<FlammableBehavior>(go, ("_flammableThreshold", 100f), ("_flammableCooldownPerSecond", 100f), ("_potentialFirePositions", spots),
                ("_firePrefab", Fire(Engine.CreatePrefab("Small"))), ("_largeFirePrefab", Fire(Engine.CreatePrefab("Large"))));
            go.SetActive(true);
            // Heat adds up across calls: 99 stays below the threshold of 100, adding 53 brings it
            // to 152 and lights one fire, and adding 1000 more lights a fire on each of the four
            // spots.
            foreach (var (force, count) in new[] { (99f, 0), (53f, 1), (1000f, 4) })
            {
                flammable.ApplyFireForce(force);
                Engine.RunFrames(1);
                Assert.Equal(count, go.GetComponentsInChildren<FireBehavior>().Length);
            }
            var fires = go.GetComponentsInChildren<FireBehavior>();
            // Names are cut to five characters so anything after the prefab name is ignored; two
            // of the four fires must come from the large prefab.
            Assert.Equal(new[] { "Large", "Large", "Small", "Small" }, fires.Select(f => f.name.Substring(0, 5)).OrderBy(n => n));
            Assert.All(fires, f => Assert.Contains(f.transform.parent, spots));
            // With cooling at 100 per second, three seconds without heat put every fire out. The
            // fires are then expected inactive under the ObjectPool instead of destroyed, which is
            // why inactive children are included in the count.
            Engine.RunSeconds(3f);
            Assert.Empty(Object.FindObjectsOfType<FireBehavior>());
            Assert.True(ObjectPool.Instance.GetComponentsInChildren<FireBehavior>(true).Length >= 4);
        }

        [Fact]
        public void LightSensorLightsWhileSomethingComesBy()
        {
            Audio();
            var go = Build("Lamp");
            var light = Child("Light", go.transform);
            Add<LightSensorBehavior>(go, ("_timeOutInMilliseconds", 1000f), ("_turnOnSound", "On"), ("_turnOffSound", "Off"), ("_lights", new[] { light }));
            Add<BoxCollider>(go, ("isTrigger", true), ("size", Vector3.one * 4f));
            Activate(go);
            // The visitor appears at the origin inside the 4-unit trigger, leaves for one frame at
            // 0.6 s and comes back. At 1.2 s the light is still on even though 1000 ms have passed
            // since the first entry, so the re-entry restarted the timer, and On has played only
            // once. By 1.7 s the light is off and Off has played.
            var visitor = new GameObject("Player").AddComponent<CharacterController>();
            Engine.RunSeconds(0.6f);
            visitor.transform.position = new Vector3(10f, 0f, 0f);
            Engine.RunFrames(1);
            visitor.transform.position = Vector3.zero;
            Engine.RunSeconds(0.6f);
            Assert.True(light.activeSelf);
            Assert.Equal(new[] { "On" }, MasterAudio.Played.Select(p => p.Group));
            Engine.RunSeconds(0.5f);
            Assert.False(light.activeSelf);
            Assert.Equal(new[] { "On", "Off" }, MasterAudio.Played.Select(p => p.Group));
        }

        [Fact]
        public void MillTurnsAtARandomizedSpeed()
        {
            var mills = new[] { Build("Mill"), Build("Mill") };
            foreach (var mill in mills) Add<MillRotationBehavior>(mill).gameObject.SetActive(true);
            Engine.RunSeconds(1f);
            // After one second each mill must have turned between 2.4 and 7.6 degrees, and the two
            // angles must differ; that is how the randomized speed is checked.
            var angles = mills.Select(m => Quaternion.Angle(Quaternion.identity, m.transform.rotation)).ToArray();
            Assert.All(angles, a => Assert.InRange(a, 2.4f, 7.6f));
            Assert.NotEqual(angles[0], angles[1]);
        }

        [Theory]
        [InlineData(5000f, true)]
        [InlineData(6000f, false)]
        public void PropaneTankLaunchesThenExplodes(float force, bool thrusts)
        {
            var go = Build("Propane");
            var body = Add<Rigidbody>(go, ("isKinematic", true));
            var model = Child("Model", go.transform);
            var thruster = Add<Thruster>(Child("Thruster", go.transform), ("_thrustTime", 0.5f), ("_thrustForce", 100f));
            var explosion = Add<ExplosionBehavior>(Child("Explosion", go.transform), ("_duration", 0.5f));
            var tank = Add<PropaneTankBehavior>(go, ("_igitionPosition", go.transform), ("_model", model), ("_thruster", thruster), ("_explosion", explosion));
            Activate(go);
            // The ignition force is delivered in two halves, and the first half alone starts
            // nothing and leaves the body kinematic.
            tank.Ignite(force / 2);
            Engine.RunFrames(1);
            Assert.True(!thruster.IsThrusting && model.activeSelf && body.isKinematic);
            tank.Ignite(force / 2);
            // A total of 5000 launches the tank, with the thruster running and the model shown. A
            // total of 6000 skips the launch and explodes at once with the model hidden. In both
            // rows the tank later explodes and is destroyed, each step within one second.
            Assert.Equal((thrusts, thrusts, !thrusts), (thruster.IsThrusting, model.activeSelf, explosion.IsExploding));
            Engine.RunSeconds(0.2f);
            Assert.Equal(thrusts, body.velocity.y > 0f);
            Assert.True(Engine.RunUntil(() => explosion.IsExploding && !model.activeSelf, 1f));
            Assert.True(Engine.RunUntil(() => tank == null, 1f));
        }

        [Fact]
        public void CarSetsCentreOfMassAndWheelPoses()
        {
            var go = Build("Car");
            var body = Add<Rigidbody>(go);
            var centre = Child("Centre", go.transform).transform;
            centre.localPosition = new Vector3(0, -0.5f, 0.2f);
            var fields = new List<(string, object)> { ("_centerOfMass", centre) };
            foreach (var at in new[] { "FrontLeft", "FrontRight", "RearLeft", "RearRight" })
            {
                var collider = Child(at, go.transform).transform;
                // Each wheel collider gets its own pose, with x and yaw taken from fields.Count at
                // that iteration (1, 3, 5, 7). A separate Wheel transform is created beside it
                // under the car, so it does not start at the collider's pose.
                collider.SetPositionAndRotation(new Vector3(fields.Count, 0, 1), Quaternion.Euler(0, 10 * fields.Count, 0));
                fields.Add(("_wheelCollider" + at, Add<WheelCollider>(collider.gameObject)));
                fields.Add(("_wheelTransform" + at, Child("Wheel", collider.parent).transform));
            }
            Add<CarBehavior>(go, fields.ToArray());
            Activate(go);
            Assert.Equal(centre.localPosition, body.centerOfMass);
            // Every entry after index 0 alternates collider then wheel, so each odd i pairs a
            // collider with its wheel. After activation, each wheel must match its collider's
            // world position and rotation.
            for (var i = 1; i < fields.Count; i += 2)
            {
                var (collider, wheel) = (((Component)fields[i].Item2).transform, (Transform)fields[i + 1].Item2);
                Assert.True(wheel.position == collider.position && wheel.rotation == collider.rotation);
            }
        }
    }
}
