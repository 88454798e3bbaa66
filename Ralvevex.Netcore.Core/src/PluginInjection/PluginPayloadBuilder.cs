/*
 * Runs the sending plugin registered for a runtime context and returns its result as a JSON
 * string. Throws PluginResolvingException when no such plugin is found. Interpreter.Execute calls
 * it again for every command it sends while plugins are registered.
 */
using System;
using System.Text.Json;
using Ralvevex.Netcore.Plugins.Registries;
using Ralvevex.Netcore.Utils.Exceptions.Plugins;

namespace Ralvevex.Netcore.Core.PluginInjection;

static class PluginPayloadBuilder
{
    internal static string BuildPluginsPayload(Guid runtimeContextId)
    {
        if (PluginRegistry.TryGetSendingPlugin(runtimeContextId, out var plugin))
        {
            return SerializeObject(plugin.Execute());
        }
        throw new PluginResolvingException($"Plugin for {runtimeContextId} not found.");
    }

    private static string SerializeObject(object payload)
    {
        return JsonSerializer.Serialize(payload);
    }
}
