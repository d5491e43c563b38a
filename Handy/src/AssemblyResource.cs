/*
 * Copies resources embedded in an assembly's manifest to disk or into a byte array. Each public
 * method finds its resource through GetResourceStream, which picks a manifest entry by
 * case-insensitive suffix and returns null when none fits. ReleasingResources overwrites its
 * target and reports success, ReleasingResourcesList writes only files not yet present, and
 * GetResourceByte returns the data in memory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

using Handy.Extensions;

namespace Handy.Resources
{
    public enum ResourceName
    {
        WhatsApp,
    }

    public static class AssemblyResource
    {
        /// <summary>
        /// release a resource
        /// </summary>
        public static bool ReleasingResources(ResourceName resourceName, string releasePath)
        {
            var name = "";

            // The enum value is mapped to the embedded resource name that the suffix lookup below
            // searches for.
            if (resourceName == ResourceName.WhatsApp) {
                name = "7c7fba66680ef796b916b067077cc246adacf01d";
            }

            // A failure is also traced here with the enum value and target path.
            var result = ReleasingResources(Assembly.GetExecutingAssembly(), name, releasePath);
            if (!result) {
                System.Diagnostics.Trace.TraceWarning(string.Format("release \"{0}\" to \"{1}\" failed", resourceName, releasePath));
            }

            return result;
        }

        /// <summary>
        /// release some file
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="sourceSaveFolderPath">list path</param>
        /// <param name="targetSaveFolderPath">carrie dest path</param>
        /// <param name="fileNames"></param>
        public static void ReleasingResourcesList(Assembly assembly, string sourceSaveFolderPath, string targetSaveFolderPath, List<string> fileNames)
        {
            if (fileNames == null) {
                return;
            }

            Directory.CreateDirectory(targetSaveFolderPath);
            foreach (var fileName in fileNames) {
                var filePath = targetSaveFolderPath.ExtPathCombine(fileName);
                // Files that already exist are skipped, so copies already on disk are kept.
                if (!File.Exists(filePath)) { //: only carrie not exists
                    GetResourceStream(assembly, fileName).ExtSaveToFile(filePath);
                }
            }
        }

        public static bool ReleasingResources(Assembly assembly, string sourceName, string releasePath)
        {
            var result = false;

            // The using block disposes the resource stream after the copy; a null stream is
            // allowed here.
            using (var stream = GetResourceStream(assembly, sourceName))
            {
                if (stream != null) {
                    // The stream is written only when the delete call returns true; otherwise
                    // result stays false and nothing is written.
                    if (releasePath.ExtTryDeleteFile()) { //: release
                        stream.ExtSaveToFile(releasePath);
                        result = true;
                    }
                } else {
                    Trace.TraceInformation("the resource of <" + sourceName + "> is not exists");
                }
            }

            return result;
        }

        /// <summary>
        /// get the all byte datas
        /// </summary>
        public static byte[] GetResourceByte(Assembly assembly, string sourceName)
        {
            // Gives null when the assembly is null or no resource name matches.
            return GetResourceStream(assembly, sourceName)?.ExtReadAllBytes(true);
        }

        static Stream GetResourceStream(Assembly assembly, string sourceName)
        {
            if (assembly == null) {
                return null;
            }

            // Manifest names are namespace-qualified, so "Handy.Resources.x.dll" ends with
            // "x.dll"; the first name in manifest order that ends with sourceName is used.
            var fullName = assembly.GetManifestResourceNames().FirstOrDefault(p => p.EndsWith(sourceName, StringComparison.OrdinalIgnoreCase));
            if (fullName == null) {
                 Trace.TraceWarning("can not find resource name: " + sourceName);
                 return null;
            }

            return assembly.GetManifestResourceStream(fullName);
        }
    }
}
