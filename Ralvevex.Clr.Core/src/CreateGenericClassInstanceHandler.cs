/*
 * Builds an instance of a closed generic type from a command. Payload[0] is the generic type
 * definition, Payload[1] is either one Type or an array of Types used as type arguments, and any
 * further items become constructor arguments. Example: [typeof(Dictionary<,>), new[]
 * {typeof(string), typeof(int)}] creates an empty Dictionary<string, int>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvevex.Clr.Utils;

namespace Ralvevex.Clr.Core {
    internal class CreateGenericClassInstanceHandler : AbstractHandler {
        
        private int requiredParametersCount = 2;
        
        internal override object Process(Command command) {
            
            try {
                if (command.Payload.Length < this.requiredParametersCount) {
                    throw new ArgumentException(this.GetType().Name + " parameters mismatch");
                }

                Type type = (Type)command.Payload[0];
                List<Type> typeParameters = new List<Type>();

                if (!(command.Payload[1] is Array)) {
                    typeParameters.Add((Type)command.Payload[1]);
                }
                else {
                    // Each array element must be a Type, otherwise the cast throws
                    // InvalidCastException.
                    foreach (var val in (Array)command.Payload[1]) {
                        typeParameters.Add((Type) val);
                    }
                }

                object[] constructorArguments = command.Payload.Length > this.requiredParametersCount
                    ? command.Payload.Skip(this.requiredParametersCount).ToArray()
                    : new object[0];

                return Activator.CreateInstance(type.MakeGenericType(typeParameters.ToArray()), constructorArguments);
            }
            catch (Exception) {
                // A bare throw passes the same exception on with its original stack trace.
                throw;
            }
        }
    }
}
