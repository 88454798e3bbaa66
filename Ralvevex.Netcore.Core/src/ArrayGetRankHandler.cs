/*
 * Returns the number of dimensions of the array in payload slot 0; a non-array there makes the
 * cast throw InvalidCastException.
 */
using System;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class ArrayGetRankHandler : AbstractHandler {
        private int requiredParametersCount = 1;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                return ((Array) command.Payload[0]).Rank;
            } catch {
                throw;
            }
        }
    }
}
