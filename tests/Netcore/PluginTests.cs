/*
 * Checks receiving plugins. A Plugin command stores a payload for the calling thread, and a later
 * method invocation on that thread is reported to the registered plugin with that payload, the
 * type and the method. A second test starts a separate host process to show that a setup assembly
 * named in an environment variable runs when that process's first receiver starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Ralvevex.Netcore.Plugins.ExecutionContexts;
using Ralvevex.Netcore.Plugins.Interfaces;
using Ralvevex.Netcore.Plugins.Registries;
using Xunit;
using static Ralvevex.Tests.Netcore.Bridge;

namespace Ralvevex.Tests.Netcore
{
    [Collection(Serial.Name)]
    public class PluginTests
    {
        private class RecordingPlugin : ICommunityReceivingPlugin
        {
            public List<string> Calls { get; } = new List<string>();

            public void Execute(object pluginPayload, Type type, MethodInfo method)
            {
                Calls.Add($"{pluginPayload} {type.Name}.{method.Name}");
            }
        }

        [Fact]
        public void PluginCommandSetsThePayloadForTheNextCallsOnTheThread()
        {
            // Before any plugin is registered, the Plugin command itself fails.
            Assert.Contains("No receiving plugin is registered", Error(Send(CommandType.Plugin, "payload", 0)));

            var plugin = new RecordingPlugin();
            PluginRegistry.RegisterReceivingPlugin(plugin);
            try
            {
                // The reply echoes the command's second item, here the string "reference".
                Assert.Equal("reference", Result(CommandType.Plugin, "payload", "reference"));
                Assert.Equal(7, Result(CommandType.InvokeStaticMethod, TypeOf("System.Math"), "Max", 3, 7));

                Assert.Equal(new[] { "payload Math.Max" }, plugin.Calls);
            }
            finally
            {
                // Clears the thread's plugin payload so that later calls in this collection are
                // not reported.
                ReceivingPluginsExecutionContextRegistry.SetContext(null);
            }
        }

        [Fact]
        public void SetupNamedByTheEnvironmentRunsWhenTheFirstReceiverStarts()
        {
            var hostPath = Path.Combine(AppContext.BaseDirectory, "SetupHost.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{hostPath}\"") { RedirectStandardOutput = true, RedirectStandardError = true };
            // The host is pointed at its own assembly as the setup to run. Its combined output is
            // then checked for the plugin call and the result.
            start.Environment["RALVEVEX_SETUP_DLL_PATH"] = hostPath;

            using var host = Process.Start(start);
            var output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
            host.WaitForExit();

            Assert.Contains("plugin: payload-from-host Math.Max", output);
            Assert.Contains("result: 7", output);
            Assert.Equal(0, host.ExitCode);
        }
    }
}
