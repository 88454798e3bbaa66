/*
 * Returns the current target of the ITargetWrapper in slot 0, such as the wrappers made by
 * CreateRefHandler and CreateOutHandler. Any other object raises ArgumentException.
 */
using System;
using Ralvevex.Netcore.Core.TargetWrapper;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class GetRefValueHandler : AbstractHandler {
        private int requiredParametersCount = 1;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                if (command.Payload[0] is ITargetWrapper targetWrapper) {
                    return targetWrapper.GetTarget();
                }
                throw new ArgumentException("Element does not exist");

            } catch {
                throw;
            }
        }
    }
}
