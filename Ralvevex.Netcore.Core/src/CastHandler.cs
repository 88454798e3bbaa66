/*
 * Converts payload slot 1 to the Type held in slot 0 using Convert.ChangeType.
 */
using System;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class CastHandler : AbstractHandler {
        private int requiredParametersCount = 2;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                    var type = (Type) command.Payload[0];

                // An array value is converted item by item into a new array of the target's
                // element type, so slot 0 must then be an array type. For example, target double[]
                // with value int[]{1,2} yields double[]{1.0, 2.0}.
                if(command.Payload[1] is Array arrayToConvert) {
                    var array = Array.CreateInstance(type.GetElementType(), arrayToConvert.Length);
                    for (var i = 0; i < arrayToConvert.Length; i++) {
                        array.SetValue(Convert.ChangeType(arrayToConvert.GetValue(i), type.GetElementType()), i);
                    }

                    return array;
                }

                return Convert.ChangeType(command.Payload[1], type);
            } catch {
                throw;
            }
        }
    }
}
