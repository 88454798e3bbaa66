/*
 * Loads an assembly into the current application domain, either from a file path or by assembly
 * name. A value containing .dll is loaded as a file, and a resolver is registered that looks for
 * dependencies as .dll files beside it. Any other value is parsed as an assembly name. After
 * loading, reading the exported types forces the public types to load, so version problems show up
 * here. An assembly that is already loaded counts as success, and success returns 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using Ralvevex.Netcore.Utils;
using Path = System.IO.Path;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    internal class LoadLibraryHandler : AbstractHandler
    {
        private int requiredParametersCount = 1;
        private string libraryPath_;
        private string libraryDirectory_;
        private Assembly assembly_;


        internal override dynamic Process(Command command)
        {
            try
            {
                
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                
                // ToString runs on the first item, so a null item throws NullReferenceException
                // before the empty check.
                libraryPath_ = command.Payload[0].ToString();
                
                if (string.IsNullOrEmpty(libraryPath_))
                {
                    throw new ArgumentException("Library path cannot be empty");
                }

                // The test is case-insensitive and matches anywhere in the string, so both a path
                // ending in My.DLL and a value like lib.dll.x take the file branch.
                if (libraryPath_.ToLower().Contains(".dll"))
                {
                    if (!File.Exists(libraryPath_))
                    {
                        throw new FileNotFoundException("Library file does not exist");
                    }
                    // The stored directory ends with a separator, and the dependency resolver
                    // reads it later. For lib/a.dll it becomes the full path of lib followed by a
                    // separator.
                    libraryDirectory_ = Path.GetDirectoryName(Path.GetFullPath(libraryPath_)) + Path.DirectorySeparatorChar;
                    LoadAssemblyFromDll(libraryPath_);
                }
                else
                {
                    LoadAssemblyFromAssemblyName(libraryPath_);
                }

                if (assembly_ == null)
                {
                    throw new Exception("Failed to load assembly: " + libraryPath_);
                }
                
                try
                {
                    // Fetching the exported types makes the runtime load every public type. This
                    // fails when dependencies or the framework version can't be satisfied.
                    assembly_.GetExportedTypes();
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to load assembly: " + libraryPath_ + "\nCheck if .NET is installed in the same or newer version as the library was compiled with.\nError: " + e.Message);
                }
                
                return 0;
            }
            catch (Exception e)
            {
                
                // A failure whose message says an assembly of that name is already loaded is
                // treated as success and returns 0.
                if (e.Message.Contains("Assembly with same name is already loaded"))
                {
                    return 0;
                }
                throw;
            }
        }

        private void LoadAssemblyFromDll(string path)
        {
            // Each .dll load adds another resolver. Every resolver reads libraryDirectory_ when it
            // runs, not when it was added, so all of them look in the directory of the most
            // recently loaded library.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler((sender, args) =>
            {
                try
                {
                    AssemblyName assemblyName = new AssemblyName(args.Name);
                    string dependencyPath = Path.Combine(libraryDirectory_, assemblyName.Name + ".dll");
                    return Assembly.LoadFrom(dependencyPath);
                }
                catch
                {
                    // Returning null leaves the dependency unresolved by this handler, and the
                    // runtime goes on to report its own load failure.
                    return null;
                }
            });
            assembly_ = Assembly.LoadFrom(path);
        }

        private void LoadAssemblyFromAssemblyName (string assemblyName) 
            {
                AssemblyName assembly = new AssemblyName(assemblyName);
                // Assembly.Load resolves the name through the runtime's normal probing rather than
                // a file path.
                assembly_ = Assembly.Load(assembly);
            }
    }
}
