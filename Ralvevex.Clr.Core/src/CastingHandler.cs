/*
 * Converts a command's first payload value to the Type held in its second payload slot.
 */
using System;

namespace Ralvevex.Clr.Core
{
    public class CastingHandler : AbstractHandler
    {
        internal override object Process(Ralvevex.Clr.Utils.Command command)
        {
            var variable = command.Payload[0];
            var destinationType = (Type) command.Payload[1];
            // ChangeType throws when the value cannot be converted to that type.
            return Convert.ChangeType(variable, destinationType);
        }
    }
}
