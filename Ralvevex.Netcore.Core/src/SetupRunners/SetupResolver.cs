/*
 * Runs an optional custom setup from a DLL whose path comes from an environment variable. The
 * assembly is loaded through ExternalLoadContext, the first concrete type that passes the ISetup
 * interface test is created, and its Execute is called. Resolve sets IsCalled afterwards, also
 * when no path is set, but not when setup throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ralvevex.Netcore.Core.SetupRunners.Exceptions;
using Ralvevex.Netcore.Plugins;

namespace Ralvevex.Netcore.Core.SetupRunners;

public static class SetupResolver
{
    private static string _setupDllPath = Environment.GetEnvironmentVariable("RALVEVEX_SETUP_DLL_PATH") ?? string.Empty;
    private const string DebugPluginLoaderName = "RALVEVEX_DEBUG_PLUGIN_LOADER";
    /// <summary>
    /// Debug output and passing errors through unchanged are on only when this variable equals
    /// "true", ignoring case.
    /// </summary>
    private static readonly bool _debugPluginLoader = Environment.GetEnvironmentVariable(DebugPluginLoaderName)?.ToLowerInvariant() == "true";
    public static bool IsCalled { get; private set; } = false;

    public static void Resolve()
    {
        if (!string.IsNullOrWhiteSpace(_setupDllPath))
        {
            try
            {
                ExecuteSetup(GetAssembly());
            }
            catch (Exception e)
            {
                if (_debugPluginLoader)
                {
                    // In debug mode the original exception propagates with its stack. Otherwise
                    // only its message is kept, in a SetupResolvingException.
                    throw;
                }
                throw new SetupResolvingException($"Setup resolving failed: {e.Message}");
            }
        }

        IsCalled = true;
    }

    private static void ExecuteSetup(Assembly setupRunnerAssembly)
    {
        if (_debugPluginLoader)
        {
            Console.WriteLine("[RALVEVEX_DEBUG_PLUGIN_LOADER] Executing custom setup.");
        }
        var setupRunnerType = setupRunnerAssembly
            .GetTypes().FirstOrDefault(t =>
                !t.IsInterface && !t.IsAbstract && t.GetInterfaces().Any(i => i.IsAssignableFrom(typeof(ISetup))));
        if (setupRunnerType != null)
        {
            if (_debugPluginLoader)
            {
                Console.WriteLine("[RALVEVEX_DEBUG_PLUGIN_LOADER] Setup type found: " + setupRunnerType.FullName);
            }
            // The type needs a public parameterless constructor. If no type matches, nothing runs
            // and no error is raised.
            var setup = (ISetup)Activator.CreateInstance(setupRunnerType);
            setup.Execute();
        }
    }

    private static Assembly GetAssembly()
    {
        if (string.IsNullOrEmpty(_setupDllPath) || !File.Exists(_setupDllPath))
        {
            throw new FileNotFoundException($"File not found in location: {_setupDllPath}");
        }

        var context = new ExternalLoadContext(_setupDllPath, _debugPluginLoader);
        return context.LoadFromAssemblyPath(_setupDllPath); 
    }
}
