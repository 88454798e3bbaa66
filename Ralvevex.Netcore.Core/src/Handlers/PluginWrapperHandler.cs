/*
 * Unwraps a plugin-wrapped command: builds a receiving-plugin execution context from the wrapped
 * payload and the resolved receiving plugin, registers it, and hands back the second payload item
 * unchanged.
 */
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Plugins.ExecutionContexts;
using Ralvevex.Netcore.Plugins.Interfaces;
using Ralvevex.Netcore.Plugins.Registries;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class PluginWrapperHandler : AbstractHandler
    {
        private const int _requiredParametersCount = 2;

        internal override object Process(Command command)
        {
            // Payload[0] and Payload[1] are both read below, so the command is validated against
            // two parameters first.
            Validate(command, _requiredParametersCount, GetType().Name);
            var wrappedPayload = command.Payload[0];
            var remoteReferenceCreatedOnCallingRuntime = command.Payload[1];

            ICommunityReceivingPlugin communityReceivingPlugin = PluginRegistry.ResolveReceivingPlugin();
            var context = new ReceivingPluginsExecutionContext();
            context.SetPluginPayload(wrappedPayload);
            context.AddPluginImplementation(communityReceivingPlugin);
            // The context gets its payload and plugin before it is registered.
            ReceivingPluginsExecutionContextRegistry.SetContext(context);
            // The wrapped payload is not returned; the caller gets the reference created on the
            // calling runtime.
            return remoteReferenceCreatedOnCallingRuntime;
        }
    }
}
