// Stand-in for the mod.io plugin: no server, answers from a local store; user ids persisted under persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace ModIO
{
    [Serializable]
    public class Modfile
    {
        public int id;
        public string version = "";
    }

    [Serializable]
    public class ModProfile
    {
        public int id;
        public string name = "";
        public Modfile currentBuild = new Modfile();
        public string[] tagNames = Array.Empty<string>();
    }

    public enum LogoSize
    {
        Original,
        Thumbnail_320x180,
        Thumbnail_640x360,
        Thumbnail_1280x720
    }

    public class WebRequestError
    {
        public string message;

        public WebRequestError(string message)
        {
            this.message = message;
        }

        public override string ToString()
        {
            return message;
        }
    }

    public static class DataStorage
    {
        public static string INSTALLATION_DIRECTORY => Path.Combine(Application.persistentDataPath, "mod.io", "installations");
    }

    public static class UserDataStorage
    {
        public static void SetActiveUser<T>(T userId, Action<bool> onComplete)
        {
            onComplete?.Invoke(true);
        }
    }

    public class FileDownloadInfo
    {
        public bool isDone;
        public UnityWebRequest request = new UnityWebRequest();
    }

    public static class DownloadClient
    {
        public static FileDownloadInfo GetActiveModBinaryDownload(int modId, int modfileId)
        {
            return null;
        }
    }

    public static class LocalUser
    {
        private class Data
        {
            public List<int> EnabledModIds { get; set; } = new List<int>();
            public List<int> SubscribedModIds { get; set; } = new List<int>();
        }

        private static Data _data;

        static LocalUser()
        {
            Engine.Resetting += () => _data = null;
        }

        public static List<int> EnabledModIds => Current.EnabledModIds;
        public static List<int> SubscribedModIds => Current.SubscribedModIds;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "mod.io", "user.json");

        private static Data Current
        {
            get
            {
                if (_data == null)
                {
                    _data = File.Exists(FilePath) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(FilePath)) ?? new Data() : new Data();
                    _data.EnabledModIds ??= new List<int>();
                    _data.SubscribedModIds ??= new List<int>();
                }
                return _data;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Current));
        }
    }

    public static class ModManager
    {
        private static readonly Dictionary<int, ModProfile> _store = new Dictionary<int, ModProfile>();

        static ModManager()
        {
            Engine.Resetting += () => _store.Clear();
        }

        public static void AddToLocalStore(ModProfile profile)
        {
            _store[profile.id] = profile;
        }

        /// <summary>
        /// This stub answers only from the local store: unknown ids are silently dropped and
        /// onError is never called, unlike mod.io, which queries its server.
        /// </summary>
        public static void GetModProfiles(IEnumerable<int> ids, Action<List<ModProfile>> onSuccess, Action<WebRequestError> onError)
        {
            onSuccess?.Invoke(ids.Where(_store.ContainsKey).Select(x => _store[x]).ToList());
        }

        public static string GetModInstallDirectory(int modId, int modfileId)
        {
            return Path.Combine(DataStorage.INSTALLATION_DIRECTORY, $"{modId}_{modfileId}");
        }

        /// <summary>
        /// Reports success without downloading anything, unlike mod.io, which fetches and installs
        /// the modfile.
        /// </summary>
        public static void DownloadAndUpdateMod(int modId, Action onSuccess, Action<WebRequestError> onError)
        {
            onSuccess?.Invoke();
        }

        /// <summary>
        /// Returns a blank 4×4 texture here instead of the mod's downloaded logo.
        /// </summary>
        public static void GetModLogo(ModProfile profile, LogoSize size, Action<Texture2D> onSuccess, Action<WebRequestError> onError)
        {
            onSuccess?.Invoke(new Texture2D(4, 4));
        }

        public static void UninstallMod(int modId, Action<bool> onComplete)
        {
            if (Directory.Exists(DataStorage.INSTALLATION_DIRECTORY))
            {
                foreach (var directory in Directory.GetDirectories(DataStorage.INSTALLATION_DIRECTORY, $"{modId}_*"))
                {
                    Directory.Delete(directory, true);
                }
            }
            onComplete?.Invoke(true);
        }
    }
}
