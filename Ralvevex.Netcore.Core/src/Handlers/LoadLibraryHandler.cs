/*
 * Loads an assembly named by the first payload element, either from a .dll file path or by
 * assembly name. Each loaded assembly is recorded in a process-wide set that GetLoadedAssemblies
 * returns. Process returns 0 without loading when a matching assembly is already in the current
 * AppDomain, and also when a FileLoadException reports that the same name is already loaded. After
 * a load, VerifyAssemblyLoads calls GetExportedTypes so that type-resolution failures surface
 * immediately as an AssemblyLoadException. File loads also register an AssemblyResolve handler
 * that looks for dependencies beside the loaded file.
 */
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;
using Ralvevex.Netcore.Utils.ConnectionData;
using Ralvevex.Netcore.Utils.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class LoadLibraryHandler : AbstractHandler
    {
        /// <summary>
        /// Holds the assembly loaded by this instance's latest call. The load helpers set it, and
        /// the null check and VerifyAssemblyLoads read it afterwards.
        /// </summary>
        private Assembly? _assembly;
        private const int _requiredParametersCount = 1;
        /// <summary>
        /// The set is static, so it collects assemblies from every handler instance, including
        /// dependencies found by the resolve handlers.
        /// </summary>
        private static readonly HashSet<Assembly> _loadedAssemblies = new HashSet<Assembly>();

        public static HashSet<Assembly> GetLoadedAssemblies()
        {
            return _loadedAssemblies;
        }

        internal override object Process(Command command)
        {
            try
            {
                Validate(command, _requiredParametersCount, GetType().Name);
                var libraryPath = command.Payload[0].ToString();
                if (string.IsNullOrWhiteSpace(libraryPath))
                    throw new ArgumentException("Library path cannot be empty");

                // If already loaded, no-op
                if (IsAlreadyLoaded(libraryPath!))
                    return 0;

                  // Load assembly
                if (libraryPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    LoadAssemblyFromDllChecked(libraryPath);
                else
                    LoadAssemblyFromAssemblyName(libraryPath);

                if (_assembly == null)
                    throw new ArgumentNullException($"Cannot load a library on path: {libraryPath}");

                VerifyAssemblyLoads(libraryPath);


                return 0;
            }
            catch (FileLoadException e) when (e.Message.Contains("Assembly with same name is already loaded", StringComparison.OrdinalIgnoreCase))
            {
                // Swallow duplicate-load error
                return 0;
            }
        }

        private void LoadAssemblyFromDllChecked(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException($"Library file {path} does not exist");

            LoadAssemblyFromDll(path);
        }

        private void LoadAssemblyFromDll(string path)
        {
            // Each file load adds another handler bound to that file's directory. A request for
            // "Dep, Version=..." tries <dir>/Dep.dll, and returning null leaves resolution to
            // other handlers.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                try
                {
                    // The AssemblyName's Name drops version, culture and key token, so only the
                    // simple name forms the file name.
                    var requestedName = new AssemblyName(args.Name).Name;
                    var dir = Path.GetDirectoryName(path);
                    if (dir == null) return null;
                    var candidate = Path.Combine(dir, $"{requestedName}.dll");
                    if (!File.Exists(candidate)) return null;
                    var dep = Assembly.LoadFrom(candidate);
                    _loadedAssemblies.Add(dep);
                    return dep;
                }
                catch
                {
                    return null;
                }
            };

            _assembly = Assembly.LoadFrom(path);
            _loadedAssemblies.Add(_assembly);
        }

        private void LoadAssemblyFromAssemblyName(string providedAssemblyName)
        {
            var assemblyName = new AssemblyName(providedAssemblyName);
            _assembly = Assembly.Load(assemblyName);
            _loadedAssemblies.Add(_assembly);
        }

        private void VerifyAssemblyLoads(string libraryPath)
        {
            try
            {
                // Enumerating the public types forces them to be resolved, so missing dependencies
                // or an incompatible framework throw here rather than at first use.
                _assembly?.GetExportedTypes();
            }
            catch (Exception ex)
            {
                throw new AssemblyLoadException(
                   $"Failed to load assembly: {libraryPath}{Environment.NewLine}" +
                   $"Check if .NET is installed in the same or newer version as the library was compiled with.{Environment.NewLine}" +
                   $"Error: {ex.Message}");
            }
        }

        private static bool IsAlreadyLoaded(string pathOrName)
        {
            if (string.IsNullOrWhiteSpace(pathOrName)) return false;

            var isDllPath = pathOrName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
            var loaded = AppDomain.CurrentDomain.GetAssemblies();

            // Paths are made absolute and compared case-insensitively with each assembly's
            // Location. Names match on the simple name only, so any loaded version of "Lib" counts
            // as already loaded.
            if (isDllPath)
            {
                string fullPath;
                try { fullPath = Path.GetFullPath(pathOrName); }
                catch { return false; }

                foreach (var a in loaded)
                {
                    // Location throws for dynamic assemblies, so those are skipped.
                    try
                    {
                        if (string.Equals(a.Location, fullPath, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                    catch { }
                }
            }
            else
            {
                AssemblyName parsed;
                try { parsed = new AssemblyName(pathOrName); }
                catch { return false; }

                foreach (var a in loaded)
                {
                    if (string.Equals(a.GetName().Name, parsed.Name, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }
    }
}
