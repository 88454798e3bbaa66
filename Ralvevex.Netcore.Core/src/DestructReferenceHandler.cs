/*
 * Removes the reference cached under the string id in payload slot 0 from ReferencesCacheStore and
 * returns whatever DeleteReference reports. A non-string id makes the cast throw.
 */
using System;
using Ralvevex.Netcore.Core.ReferenceCaches;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    internal class DestructReferenceHandler : AbstractHandler {
        private int requiredParametersCount = 1;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                var referenceGuid = (string)command.Payload[0];
               return ReferencesCacheStore.Instance.DeleteReference(referenceGuid);
            } catch {
                throw;
            }
        }
    }
}
