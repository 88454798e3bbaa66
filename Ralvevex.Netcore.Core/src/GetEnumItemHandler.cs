/*
 * Produces an enum value from the enum Type in slot 0 and either a member name or a numeric value
 * in slot 1.
 */
using System;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    internal class GetEnumItemHandler : AbstractHandler {
        private int requiredParametersCount = 2;

        internal override object Process(Command command) {
            try
            {
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                // A string in slot 1 is parsed as a member name, so "Friday" on DayOfWeek gives
                // DayOfWeek.Friday. A non-string falls through to Enum.ToObject, which reads it as
                // the underlying number, so 5 gives the same member.
                if (command.Payload[0] is Type enumType && enumType.IsEnum && command.Payload[1] as string is var enumValueString)
                {
                    if (enumValueString != null)
                    {
                        return Enum.Parse(enumType, enumValueString);
                    }
                }

                if (command.Payload[0] is Type constStructType && constStructType.IsEnum)
                {
                    return Enum.ToObject(constStructType, command.Payload[1]);
                }

                // This line is reached only when slot 0 is not an enum Type.
                throw new ArgumentException(string.Format("Enum {0} not found", command.Payload[0].ToString()));
            }
            catch
            {
                throw;
            }
        }
    }
}
