using Cysharp.Threading.Tasks;
using System.Threading;

namespace FireworksMania.Persistance
{
    /// <summary>
    /// Saves and loads state objects to file paths. Each operation has a blocking form and an async
    /// form that takes a cancellation token.
    /// </summary>
    public interface IPersistenceService
    {
        void SaveToFile(object state, string filePath);
        UniTask SaveToFileAsync(object state, string filePath, CancellationToken token);
        T LoadFromFile<T>(string filePath);
        UniTask<T> LoadFromFileAsync<T>(string filePath, CancellationToken token);
    }
}
