/*
 * Holds one payload and a list of receiving plugins. Each SetPluginPayload replaces the payload,
 * while plugins accumulate in the order they are added, duplicates included. ExecutePlugins runs
 * them in that order.
 */
using System.Collections.Generic;
using Ralvevex.Netcore.Plugins.Interfaces;

namespace Ralvevex.Netcore.Plugins.ExecutionContexts;

public class ReceivingPluginsExecutionContext
{
    public object PluginPayload { get; private set; }

    public List<ICommunityReceivingPlugin> PluginImplementations { get; } = new List<ICommunityReceivingPlugin>();

    public void SetPluginPayload(object pluginPayload)
    {
        PluginPayload = pluginPayload;
    }

    public void AddPluginImplementation(ICommunityReceivingPlugin plugin)
    {
        PluginImplementations.Add(plugin);
    }
}
