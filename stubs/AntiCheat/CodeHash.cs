// Replacement for CodeStage Anti-Cheat Toolkit's code hashing: SHA1 of the game's built files, obscured string decryption, hash helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CodeStage.AntiCheat.Utils;
using UnityEngine;

namespace CodeStage.AntiCheat.Genuine.CodeHash
{
    public class HashGeneratorResult
    {
        public bool Success => ErrorMessage == null;
        public string SummaryHash { get; }
        public IReadOnlyList<string> FileHashes { get; }
        public string ErrorMessage { get; }

        public HashGeneratorResult(string summaryHash, IReadOnlyList<string> fileHashes, string errorMessage)
        {
            SummaryHash = summaryHash;
            FileHashes = fileHashes ?? Array.Empty<string>();
            ErrorMessage = errorMessage;
        }

        public bool HasFileHash(string hash)
        {
            return FileHashes.Contains(hash);
        }
    }

    public static class CodeHashGenerator
    {
        public static event Action<HashGeneratorResult> HashGenerated;
        public static HashGeneratorResult LastResult { get; private set; }

        static CodeHashGenerator()
        {
            Engine.Resetting += () =>
            {
                HashGenerated = null;
                LastResult = null;
            };
        }

        public static void Generate()
        {
            HashGeneratorResult result;
            try
            {
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "FireworksMania");
                var folder = assembly != null && !string.IsNullOrEmpty(assembly.Location) ? Path.GetDirectoryName(assembly.Location) : AppContext.BaseDirectory;
                var files = Directory.GetFiles(folder, "*.dll");
                if (files.Length == 0)
                {
                    throw new FileNotFoundException($"No build files to hash in '{folder}'");
                }
                var sha1 = new SHA1Wrapper();
                var fileHashes = files.Select(f => StringUtils.HashBytesToHexString(sha1.ComputeHash(File.ReadAllBytes(f)))).OrderBy(h => h, StringComparer.Ordinal).ToList();
                var summaryHash = StringUtils.HashBytesToHexString(sha1.ComputeHash(StringUtils.StringToBytes(string.Concat(fileHashes))));
                sha1.Clear();
                result = new HashGeneratorResult(summaryHash, fileHashes, null);
            }
            catch (Exception e)
            {
                result = new HashGeneratorResult(null, null, e.Message);
            }
            LastResult = result;
            HashGenerated?.Invoke(result);
        }
    }
}

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredString
    {
        public static string Decrypt(char[] value, char[] key)
        {
            var result = new char[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                result[i] = (char)(value[i] ^ key[i % key.Length]);
            }
            return new string(result);
        }
    }
}

namespace CodeStage.AntiCheat.Utils
{
    public static class StringUtils
    {
        public static byte[] StringToBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        public static string HashBytesToHexString(byte[] hash)
        {
            return Convert.ToHexString(hash);
        }
    }

    public class SHA1Wrapper
    {
        private SHA1 _sha1 = SHA1.Create();

        public byte[] ComputeHash(byte[] bytes)
        {
            _sha1 ??= SHA1.Create();
            return _sha1.ComputeHash(bytes);
        }

        public void Clear()
        {
            _sha1?.Dispose();
            _sha1 = null;
        }
    }
}
