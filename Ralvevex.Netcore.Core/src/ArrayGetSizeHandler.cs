/*
 * Returns the size of the array or list in payload slot 0, and for arrays an optional second item
 * selects a dimension.
 */
using System;
using System.Collections;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class ArrayGetSizeHandler : AbstractHandler {
        private int requiredParametersCount = 1;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                switch (command.Payload[0])
                {
                    case Array a:
                        return getArrayLength(command);
                    case IList l:
                        return l.Count;
                    default:
                        throw new ArgumentException(string.Format("Cannot get size of {0}",
                            command.Payload[0].ToString()));
                }
               
            } catch {
                throw;
            }
        }

        /// <summary>
        /// With exactly two payload items, slot 1 is a dimension index, so GetLength returns 3 for
        /// dimension 0 of int[3,4]. Otherwise Length gives the count across all dimensions, which
        /// is 12 for the same array.
        /// </summary>
        private int getArrayLength(Command command)
        {
            if (command.Payload.Length == 2) {
                var ind = (int) command.Payload[1];
                return ((Array) command.Payload[0]).GetLength(ind);
            }
            return ((Array)command.Payload[0]).Length;
        }
    }
}
