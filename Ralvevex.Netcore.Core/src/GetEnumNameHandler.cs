/*
 * Returns the member name of the single enum value in the payload through ToString, so
 * DayOfWeek.Friday gives "Friday". A value with no named member comes back as its number in text
 * form.
 */
using System;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    internal class GetEnumNameHandler : AbstractHandler {
        private int requiredParametersCount = 1;

        internal override object Process(Command command) {
            try
            {
                if (command.Payload.Length != requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                if (command.Payload[0] is Enum)
                {
                    return command.Payload[0].ToString();
                }

                throw new ArgumentException(string.Format("Enum {0} not found", command.Payload[0].ToString()));
            }
            catch
            {
                throw;
            }
        }
    }
}
