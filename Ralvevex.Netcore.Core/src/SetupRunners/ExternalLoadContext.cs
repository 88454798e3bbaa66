/*
 * Loads an external assembly and its dependencies into a separate load context, but returns the
 * already loaded Ralvevex.Netcore.Plugins so both sides share one copy of its types. A second copy
 * of that assembly would define distinct types, and casts such as the one to ISetup in
 * SetupResolver would then fail.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Ralvevex.Netcore.Core.SetupRunners
{
    /// <summary>
    /// Loader injecting Ralvevex.Netcore.Plugins and resolving all other dependencies of Ralvevex.Netcore.Plugins...
    /// from current execution context
    /// </summary>
    public class ExternalLoadContext : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver _resolver;
        private readonly bool _debugPluginLoader;

        public ExternalLoadContext(string pluginDllPath, bool debugPluginLoader = false)
        {
            _debugPluginLoader = debugPluginLoader;
            _resolver = new AssemblyDependencyResolver(pluginDllPath);
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            if (assemblyName.Name == "Ralvevex.Netcore.Plugins")
            {
                if (_debugPluginLoader)
                {
                    Console.WriteLine("[GG_DEBUG_PLUGIN_LOADER] Request to load: " + assemblyName.FullName);
                }
                // If no copy is loaded yet, the name falls through to normal resolution below.
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Ralvevex.Netcore.Plugins");
                if (assembly != null)
                {
                    return assembly;
                }
            }
            // The resolver reads the dependency list next to the given DLL. Returning null lets
            // the default load context try instead.
            var path = _resolver.ResolveAssemblyToPath(assemblyName);
            if (path != null)
            {
                if (_debugPluginLoader)
                {
                    Console.WriteLine("[GG_DEBUG_PLUGIN_LOADER] Loading from path: " + path);
                }
                return LoadFromAssemblyPath(path);
            }
            return null;
        }
    }
}
