using System.Diagnostics.CodeAnalysis;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// This class is used to handle primitive types and enums
    /// </summary>
    internal class ValueHandler : AbstractHandler
    {
        internal override dynamic Process(Command command)
        {
            return command.Payload[0];
        }
    }
}
