/*
 * Makes the rule set that looks type names up in the metadata of the referenced assembly files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace AppConfigVerifier
{
    public class InclusionExclusionRuleSetCreator
    {
        private readonly string[] references;
        private readonly string[] defaultReferences;

        public InclusionExclusionRuleSetCreator(string[] references, string[] defaultReferences)
        {
            this.references = references;
            this.defaultReferences = defaultReferences;
        }

        public Action<string, Location, Location> Create(GlobalContext context)
        {
            // ToLookup runs at once and reads the type names of every file, grouped
            // case-insensitively by file name without extension. The same name in both arrays
            // forms one group holding both files' names.
            var assemblies = references.Concat(defaultReferences).ToLookup(Path.GetFileNameWithoutExtension, ReadTypeNames, StringComparer.OrdinalIgnoreCase);
            return (value, start, end) =>
            {
                // For "A.B, Lib, Culture=neutral" this gives type "A.B" and assembly "Lib". With
                // no comma, assembly is null and every file is searched.
                var parts = value.Split(',', StringSplitOptions.TrimEntries);
                var type = parts[0];
                var assembly = parts.ElementAtOrDefault(1);
                if (assembly != null && !assemblies.Contains(assembly))
                {
                    // This is only a warning, and the type lookup is skipped.
                    context.Report(this, false, start, end, "Assembly " + assembly + " is not referenced, so " + type + " is not checked");
                }
                else if (!(assembly != null ? assemblies[assembly] : assemblies.SelectMany(group => group)).Any(names => names.Contains(type)))
                {
                    // The type must match a name exactly and case-sensitively in some file of that
                    // group, or in any file when no assembly was given.
                    context.Report(this, true, start, end, "Type " + type + " not found");
                }
            };
        }

        private static string[] ReadTypeNames(string file)
        {
            using var peReader = new PEReader(File.OpenRead(file));
            var metadata = peReader.GetMetadataReader();
            // Each name is the namespace, a dot, then the simple name, to match the type part of
            // the attribute.
            return metadata.TypeDefinitions.Select(metadata.GetTypeDefinition).Select(type => metadata.GetString(type.Namespace) + "." + metadata.GetString(type.Name)).ToArray();
        }
    }
}
