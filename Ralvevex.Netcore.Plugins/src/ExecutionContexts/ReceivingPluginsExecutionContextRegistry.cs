using System;

namespace Ralvevex.Netcore.Plugins.ExecutionContexts;

/// <summary>
/// One context per thread: it applies to the calls made after the Plugin command on that thread.
/// </summary>
public static class ReceivingPluginsExecutionContextRegistry
{
    [ThreadStatic]
    private static ReceivingPluginsExecutionContext _context;

    public static void SetContext(ReceivingPluginsExecutionContext context)
    {
        _context = context;
    }

    public static ReceivingPluginsExecutionContext GetContext()
    {
        return _context;
    }
}
