/*
 * Saves and loads object graphs as binary files with BinaryFormatter, and the async variants run
 * the same synchronous work on the thread pool. On load, a nested binder resolves every type name
 * found in the stream. It accepts a type only if it is a primitive, an enum, one of a few listed
 * value types, a nullable, a type from an assembly whose name starts with "FireworksMania", or a
 * System.Collections.Generic collection. Arrays and generic arguments are checked recursively.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System;

namespace FireworksMania.Persistance
{
    public class BinaryPersistenceService : IPersistenceService
    {
        public T LoadFromFile<T>(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // A missing file yields default(T), which is null for reference types, so callers
                // must expect that result.
                return default;
            }

            var binaryFormatter = new BinaryFormatter();
            // A type refused by the binder makes Deserialize throw SerializationException, and
            // that exception leaves this method.
            binaryFormatter.Binder = new AllowedTypesSerializationBinder();
            T result;
            using (var fileStream = new FileStream(filePath, FileMode.Open))
            {
                result = (T)binaryFormatter.Deserialize(fileStream);
                fileStream.Close();
            }
            return result;
        }

        public async UniTask<T> LoadFromFileAsync<T>(string filePath, CancellationToken token)
        {
            // The true argument asks UniTask to return to the calling context once loading
            // finishes, and the token cancels the wait.
            return await UniTask.RunOnThreadPool(() => LoadFromFile<T>(filePath), true, token);
        }

        public void SaveToFile(object state, string filePath)
        {
            var binaryFormatter = new BinaryFormatter();
            // FileMode.Create overwrites any existing file at the path.
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                binaryFormatter.Serialize(fileStream, state);
                fileStream.Close();
            }
        }

        public async UniTask SaveToFileAsync(object state, string filePath, CancellationToken token)
        {
            await UniTask.RunOnThreadPool(() => SaveToFile(state, filePath), true, token);
        }

        private sealed class AllowedTypesSerializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, an unresolved name gives null and is reported the same
                // way as a refused type.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    // Arrays are judged by their element type, so int[][] recurses twice before
                    // reaching int.
                    return IsAllowed(type.GetElementType());
                }

                // One disallowed generic argument rejects the whole type, and allowed arguments
                // fall through to the checks below on the generic type itself.
                if (type.IsGenericType && type.GetGenericArguments().Any(argument => !IsAllowed(argument)))
                {
                    return false;
                }

                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
                {
                    return true;
                }

                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // The argument of Nullable<T> has already been checked by the generic test
                    // above.
                    return true;
                }

                string assemblyName = type.Assembly.GetName().Name;
                if (assemblyName.StartsWith("FireworksMania", StringComparison.Ordinal))
                {
                    return true;
                }

                // Generic collections are accepted only from the listed core assembly names, which
                // cover both the older framework and the newer runtime layouts.
                return type.Namespace == "System.Collections.Generic"
                    && (assemblyName == "mscorlib" || assemblyName == "netstandard" || assemblyName == "System" || assemblyName == "System.Private.CoreLib");
            }
        }
    }
}
