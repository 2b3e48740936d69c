/*
 * Handles a failed assembly load, given as ResolveEventArgs, by logging it and looking for a
 * same-named DLL in the application base directory. The file is loaded only when its version is
 * not lower than the one requested. Returning null lets the load keep failing.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;

namespace BrataTo.Core
{
    public static class AssemblyResolver
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AssemblyResolver));

        public static Assembly TryLoadFromBaseDirectory(object sender, ResolveEventArgs e)
        {
            var name = new AssemblyName(e.Name);
            var requestingAssembly = e.RequestingAssembly;
            var requestedVersion = name.Version;

            _logger.ErrorFormat("Error loading assembly {0} requested by {1}.\n" +
                                "Attempting to load available version manually.", name, requestingAssembly);

            // Attempt to find the assembly in the base directory of the running application
            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name.Name + ".dll");
            if (File.Exists(filePath))
            {
                var availableVersion = AssemblyName.GetAssemblyName(filePath).Version;
                if (availableVersion.CompareTo(requestedVersion) < 0)
                {
                    throw new Exception($"Error during assembly loading process." +
                        $"Available version of {name.Name} ({availableVersion}) is lower than the requested version ({requestedVersion}). Aborting load process.");
                }

                return Assembly.Load(AssemblyName.GetAssemblyName(filePath));
            }

            // Assembly could not be loaded from the base directory
            return null;
        }
    }
}
