/*
 * Keeps a single receiving plugin for the whole process. A new registration replaces the previous
 * one, and resolving before any registration throws InvalidOperationException.
 */
using System;
using Ralvevex.Netcore.Plugins.Interfaces;

namespace Ralvevex.Netcore.Plugins.Registries;

public static class PluginRegistry
{
    private static ICommunityReceivingPlugin _receivingPlugin;

    public static void RegisterReceivingPlugin(ICommunityReceivingPlugin plugin)
    {
        _receivingPlugin = plugin;
    }

    public static ICommunityReceivingPlugin ResolveReceivingPlugin()
    {
        return _receivingPlugin ?? throw new InvalidOperationException("No receiving plugin is registered.");
    }
}
