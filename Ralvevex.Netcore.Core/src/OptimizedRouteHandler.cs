/*
 * Saves the incoming command as a JSON file named after its hash code, passes that id to
 * Transmitter.RegisterOptimizedRoute and returns it.
 */
using System.Diagnostics.CodeAnalysis;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    internal class OptimizedRouteHandler : AbstractHandler
    {
        internal override dynamic Process(Command command)
        {
            try
            {
               
                // Only as stable as Command.GetHashCode; with the default implementation, equal
                // commands give different ids.
                int hash = command.GetHashCode();
                
                OptimizedRouteGenerator optimizedRouteGenerator = new OptimizedRouteGenerator();
                // The file is written before the route is registered, so a failed write leaves no
                // route registered.
                optimizedRouteGenerator.GenerateNewOptimization(hash.ToString(), command);

                Transmitter.RegisterOptimizedRoute(hash.ToString());
                
                return hash.ToString();
            }
            catch
            {
                throw;
            }
        }
    }
}
