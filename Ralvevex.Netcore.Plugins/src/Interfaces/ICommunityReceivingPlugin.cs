using System;
using System.Reflection;

namespace Ralvevex.Netcore.Plugins.Interfaces;

/// <summary>
/// Runs before a method is invoked, with the payload of the last Plugin command on that thread.
/// </summary>
public interface ICommunityReceivingPlugin
{
    void Execute(object pluginPayload, Type type, MethodInfo method);
}
