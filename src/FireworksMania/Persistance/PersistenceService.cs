/*
 * Reads and writes any object as indented JSON files with Json.NET. It offers blocking methods
 * plus async variants that run them on the thread pool and then return to the main thread.
 * Constructing an instance replaces Json.NET's global default settings.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace FireworksMania.Persistance
{
    public class PersistenceService : IPersistenceService
    {
        public PersistenceService()
        {
            // Process-wide: every later JsonConvert call without explicit settings uses indented
            // output and English culture.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { Formatting = Formatting.Indented, Culture = new CultureInfo("en") };
        }

        public void SaveToFile(object state, string filePath)
        {
            string json = JsonConvert.SerializeObject(state, Formatting.Indented);
            File.WriteAllText(filePath, json);
        }

        public async UniTask SaveToFileAsync(object state, string filePath, CancellationToken token)
        {
            await UniTask.RunOnThreadPool(() => SaveToFile(state, filePath), true, token);
        }

        public T LoadFromFile<T>(string filePath)
        {
            // A missing file yields default instead of an exception.
            if (!File.Exists(filePath))
            {
                return default;
            }

            string json = File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<T>(json);
        }

        public async UniTask<T> LoadFromFileAsync<T>(string filePath, CancellationToken token)
        {
            return await UniTask.RunOnThreadPool(() => LoadFromFile<T>(filePath), true, token);
        }
    }
}
