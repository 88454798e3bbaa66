/*
 * Creates a RefTargetWrapper whose constructor is chosen by payload length. It differs from
 * CreateOutHandler in one case: a single item always goes to the one-argument constructor, even
 * when that item is a Type.
 */
using System;
using Ralvevex.Netcore.Core.TargetWrapper;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class CreateRefHandler : AbstractHandler {
        private int requiredParametersCount = 0;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                switch (command.Payload.Length) {
                    case 0:
                        return new RefTargetWrapper();
                    case 1:
                        return new RefTargetWrapper(command.Payload[0]);
                    case 2:
                        // Two items are read as value, then Type, and any longer payload throws.
                        return new RefTargetWrapper(command.Payload[0], (Type)command.Payload[1]);

                    default:
                        throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
            } catch {
                throw;
            }
        }
    }
}
