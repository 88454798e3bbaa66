/*
 * Builds commands, encodes each to bytes, passes them to one Receiver and decodes the reply. Main
 * sends a Plugin command, then a static Math.Max call, and prints the result. Setup registers
 * PrintingPlugin, which writes its payload with the type and method names.
 */
using System;
using System.Reflection;
using Ralvevex.Clr.Core;
using Ralvevex.Netcore.Core;
using Ralvevex.Netcore.Plugins;
using Ralvevex.Netcore.Plugins.Interfaces;
using Ralvevex.Netcore.Plugins.Registries;

namespace Ralvevex.Tests.SetupHost
{
    /// <summary>
    /// A setup DLL and its host in one: started with RALVEVEX_SETUP_DLL_PATH naming this DLL, the
    /// first Receiver runs Setup, whose plugin then sees the Plugin command's payload.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var receiver = new Receiver();
            Send(receiver, new Command(RuntimeName.Netcore, CommandType.Plugin, new object[] { "payload-from-host", 0 }));
            var max = Send(receiver, new Command(RuntimeName.Netcore, CommandType.InvokeStaticMethod, new object[]
            {
                new Command(RuntimeName.Netcore, CommandType.GetType, new object[] { "System.Math" }), "Max", 3, 7
            }));
            // The decoded reply carries the return value as its first payload element.
            Console.WriteLine("result: " + max.Payload[0]);
        }

        private static Command Send(Receiver receiver, Command command)
        {
            // Both commands share one Receiver, so the plugin registered during setup is still in
            // place for the later call.
            return new CommandDecoder(receiver.SendCommand(new CommandEncoder().Encode(command))).Decode();
        }
    }

    public class Setup : ISetup
    {
        public void Execute()
        {
            PluginRegistry.RegisterReceivingPlugin(new PrintingPlugin());
        }
    }

    public class PrintingPlugin : ICommunityReceivingPlugin
    {
        public void Execute(object pluginPayload, Type type, MethodInfo method)
        {
            Console.WriteLine($"plugin: {pluginPayload} {type.Name}.{method.Name}");
        }
    }
}
