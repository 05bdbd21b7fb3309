/*
 * A Quantum Console scan rule that keeps a fixed set of built-in command classes out of the
 * console's command scan. The set is built once in the constructor, and ShouldScan checks each
 * scanned entity against it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using QFSW.QC;
using QFSW.QC.Extras;

namespace FireworksMania
{
    //Filter out uneeded built-in commands from "Quantum Console"
    public class ExcludeUnwantedBuiltinCommandsScanRule : IQcScanRule
    {
        private readonly HashSet<Type> _ignoredTypes;

        public ExcludeUnwantedBuiltinCommandsScanRule()
        {
            _ignoredTypes = new HashSet<Type>
            {
                typeof(SceneCommands),
                typeof(HttpCommands),
                typeof(FileCommands),
                typeof(CoroutineCommands),
                typeof(MegaCommands),
                typeof(TypeCommands),
                typeof(QuantumMacros),
                typeof(GraphicsCommands),
                typeof(ScreenCommands),
                typeof(QuantumRegistry)
            };
        }

        public ScanRuleResult ShouldScan<T>(T entity) where T : ICustomAttributeProvider
        {
            // Only Type entities are compared, so methods, fields and other attribute providers
            // always pass this check, even when they belong to an ignored type.
            if (entity is Type type && _ignoredTypes.Contains(type))
            {
                return ScanRuleResult.Reject;
            }

            return ScanRuleResult.Accept;
        }
    }
}
