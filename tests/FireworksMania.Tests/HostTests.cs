/*
 * Starts the host against the test data path and waits up to 10 seconds for the licence check to
 * land on the UnableToConnect scene. It then checks that the Loading scene is gone, the game
 * version was logged and the persistent managers exist with the console closed. It also checks
 * that no error or exception was logged.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using FireworksMania.Common;
using FireworksMania.Modding;
using QFSW.QC;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace FireworksMania.Tests
{
    public class HostTests : GameTest
    {
        [Fact]
        public void StartLoadsThePersistentPrefabsAndTheLicenceCheckEndsInUnableToConnect()
        {
            Host.Program.Start(DataPath);

            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UnableToConnect", 10f));
            // Two more frames are run after the switch so the Loading scene has time to unload
            // before its state is read.
            Engine.RunFrames(2);
            Assert.False(SceneManager.GetSceneByName("Loading").isLoaded);
            Assert.Contains(Log, l => l.Message == $"GameVersion: {Application.version}");
            Assert.NotNull(Object.FindObjectOfType<SceneLoadingManager>());
            Assert.NotNull(Object.FindObjectOfType<MasterAudioManager>());
            Assert.False(Object.FindObjectOfType<QuantumConsole>().IsActive);
            Assert.NotNull(Object.FindObjectOfType<ModManager>());
            Assert.DoesNotContain(Log, l => l.Type == LogType.Exception || l.Type == LogType.Error);
        }
    }
}
