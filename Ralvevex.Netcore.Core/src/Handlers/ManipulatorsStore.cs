/*
 * Keeps one shared, process-wide list of manipulators, created once with a RefOutManipulator
 * followed by a JNullManipulator.
 */
using System.Collections.Generic;
using Ralvevex.Netcore.Core.Manipulator;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal static class ManipulatorsStore
    {
        internal static List<IManipulator> Manipulators { get; } = new List<IManipulator>
        {
            new RefOutManipulator(),
            new JNullManipulator(),
        };
    }
}
