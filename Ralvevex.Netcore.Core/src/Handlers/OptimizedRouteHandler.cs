/*
 * Generates an optimized route keyed by the command's hash code as a string. It registers that id
 * with Transmitter and returns the same id, so the caller can refer to the route later.
 */
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class OptimizedRouteHandler : AbstractHandler
    {
        internal override object Process(Command command)
        {
            var optimizedHandlerId = command.GetHashCode().ToString();
            var generator = new OptimizedRouteGenerator();
            generator.GenerateNewOptimization(optimizedHandlerId, command);
            Transmitter.RegisterOptimizedRoute(optimizedHandlerId);
            return command.GetHashCode().ToString();
        }
    }
}
