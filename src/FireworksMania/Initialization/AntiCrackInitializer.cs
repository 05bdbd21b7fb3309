/*
 * Checks the runtime code hash from the anti-cheat hash generator against hashes stored in an
 * encrypted file in the data folder. If a stored file hash is absent, it logs a warning and sends
 * an analytics event. Awake subscribes OnGotHash before Start starts generation, so the handler is
 * in place when the result is reported. The file is read as raw bytes, reinterpreted as UTF-16
 * chars, decrypted with StringKey and split on Separator. The first entry is a summary hash and
 * the rest are per-file hashes. A failed generation, a missing file or text without a separator
 * all end quietly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CodeStage.AntiCheat.Genuine.CodeHash;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Utils;
using Unity.Services.Analytics;
using UnityEngine;

namespace FireworksMania.Initialization
{
    public class AntiCrackInitializer : MonoBehaviour
    {
        public const string Separator = "💖";
        public const string FileName = "globalresourcemanagers";
        public static readonly char[] StringKey = "<STRING_KEY>".ToCharArray();

        void Awake()
        {
            CodeHashGenerator.HashGenerated += OnGotHash;
        }

        void Start()
        {
            CodeHashGenerator.Generate();
        }

        /// <summary>
        /// Converts the string to bytes with StringUtils, takes their SHA-1 digest and returns it
        /// as a hex string.
        /// </summary>
        public static string GetHash(string firstBuildHash)
        {
            var _buildKey = StringUtils.StringToBytes(firstBuildHash);

            var _sha1 = new SHA1Wrapper();
            var _hash = _sha1.ComputeHash(_buildKey);
            // Clear releases the hasher's state once the digest has been taken.
            _sha1.Clear();

            return StringUtils.HashBytesToHexString(_hash);
        }

        void OnGotHash(HashGeneratorResult result)
        {
            if (!result.Success)
            {
                return;
            }

            string path = Path.Combine(Path.GetFullPath(Application.dataPath), FileName);
            if (!File.Exists(path))
            {
                return;
            }

            var text = ObscuredString.Decrypt(BytesToUnicodeChars(File.ReadAllBytes(path)), StringKey);
            // The separator check comes before Split so that text holding only a summary hash,
            // with nothing to compare per file, is ignored.
            if (text.IndexOf(Separator, StringComparison.InvariantCulture) == -1)
            {
                // Missing file hash(es).
                return;
            }

            // RemoveEmptyEntries drops empty pieces from leading, trailing or doubled separators,
            // so the array holds only non-empty hashes.
            string[] potentiallySnapshottedHashes = text.Split(new string[] { Separator }, StringSplitOptions.RemoveEmptyEntries);

            // Only a summary mismatch leads to the per-file check; a matching summary skips the
            // loop entirely.
            bool summaryHashMatches = potentiallySnapshottedHashes[0] == result.SummaryHash;
            if (!summaryHashMatches)
            {
                // Index 1 onward skips the summary hash. The first stored hash missing from the
                // result reports and returns, so each call sends at most one event.
                for (int i = 1; i < potentiallySnapshottedHashes.Length; i++)
                {
                    string oldHash = potentiallySnapshottedHashes[i];
                    // Some file hashes may match, but not all, thus we check for any missing file hash(es).
                    if (!result.HasFileHash(oldHash))
                    {
                        Debug.LogWarning($"[CRACKED VERSION] Seems like you got your hands on an cracked version of the game. Ouch! - No worries you can buy the real version here: https://store.steampowered.com/app/1079260/");

                        var myCustomEventParameters = new Dictionary<string, object>()
                        {
                            { "eventName", "houston_we_have_a_problem" },
                            { "clientVersion", Application.version },
                            { "platform", Application.platform.ToString() },
                        };

                        AnalyticsService.Instance.CustomData("houston_we_have_a_problem", myCustomEventParameters);

                        return;
                    }
                }
            }
        }

        public static char[] BytesToUnicodeChars(byte[] input)
        {
            // Each char takes two bytes, so 6 bytes give 3 chars; the block copy keeps the machine
            // byte order.
            char[] unicodeChars = new char[input.Length / sizeof(char)];

            Buffer.BlockCopy(input, 0, unicodeChars, 0, input.Length);

            return unicodeChars;
        }

        public static byte[] UnicodeCharsToBytes(char[] input)
        {
            // This is the inverse of BytesToUnicodeChars: 3 chars give 6 bytes.
            byte[] bytes = new byte[input.Length * sizeof(char)];

            Buffer.BlockCopy(input, 0, bytes, 0, bytes.Length);

            return bytes;
        }
    }
}
