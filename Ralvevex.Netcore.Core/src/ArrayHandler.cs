/*
 * Builds a typed array from the whole payload, taking the runtime type of the first item as the
 * element type, so [1, 2, 3] yields int[3]. A later item that cannot be stored as that type makes
 * the copy throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class ArrayHandler : AbstractHandler {
        private int requiredParametersCount = 1;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                var array = Array.CreateInstance(command.Payload[0].GetType(), command.Payload.Length);
                command.Payload.ToArray().CopyTo(array, 0);
                return array;
              } catch {
                throw;
            }
        }
    }
}
