/*
 * Returns a JNull built from the Type in the payload. A payload of any length other than exactly
 * one is rejected, and a non-Type item makes the cast throw.
 */
using System;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    internal class CreateNullHandler : AbstractHandler {
        private int requiredParametersCount = 1;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length != requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                var type = (Type) command.Payload[0];
                return new JNull(type);
            } catch {
                throw;
            }
        }
    }
}
