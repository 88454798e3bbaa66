/*
 * Calls a public generic instance method by reflection. The payload holds the target object, the
 * method name, one type argument or an array of them, and then the call arguments. Manipulators
 * may adjust the arguments and their types before lookup, and see the arguments again after the
 * call. The method is looked up first by argument types and then by name alone. It is then closed
 * over the type arguments and invoked on the target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    internal class InvokeGenericMethodHandler : AbstractHandler
    {
        private int requiredParametersCount = 3;
        MethodInfo method;
        MethodInfo methodWithTypes;

        internal override dynamic Process(Command command)
        {
            try
            {
                
                // Fewer than three payload items leaves no target, name or type argument to work
                // with.
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                
                method = null;

                object instance = command.Payload[0];
                Type type = instance.GetType();

                string methodName = (string) command.Payload[1];
                var genericTypesList = new List<Type>();
                // With an array, every element must be a Type; the cast throws on anything else.
                // Two type arguments give a genericTypesList of two.
                if (command.Payload[2] is Array t)
                {
                    for (int i = 0; i < t.Length; i++)
                    {
                        genericTypesList.Add((Type) t.GetValue(i));
                    }
                }
                else
                {
                    genericTypesList.Add((Type) command.Payload[2]);
                }
                
                // Items after the first three are the call arguments. With exactly three items the
                // method is called with no arguments.
                object[] args = command.Payload.Length > requiredParametersCount
                    ? command.Payload.Skip(requiredParametersCount).ToArray()
                    : new object[] { };
                
                // A null argument has no runtime type, so it is matched as object. For example,
                // args (5, null) give argument types Int32 and Object.
                Type[] argsType = args.Select(a => a?.GetType() ?? typeof(Object)).ToArray();
                ParameterModifier paramMod = new ParameterModifier();
                manipulators.ForEach(m => m.PreExecutionManipulation(args, argsType, paramMod));
                
                // If the exact match on argument types misses, the name-only lookup below follows.
                // That lookup throws AmbiguousMatchException when several public instance
                // overloads share the name.
                method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, argsType , null);
                if (method == null)
                {
                    method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
                }

                if (method == null)
                {
                    // The message lists the names of all public methods of the type, including
                    // inherited ones, with overloads repeated.
                    MethodInfo[] methods = type.GetMethods();
                    var sb = new System.Text.StringBuilder("Method " + methodName + " not found in class " +
                                                           type.Name + ". Available methods:\n");
                    foreach (var mInfo in methods)
                    {
                        sb.AppendLine(mInfo.Name);
                    }
                    throw new Exception(sb.ToString());
                }

                // The count of type arguments must equal the method's generic parameter count,
                // otherwise MakeGenericMethod throws ArgumentException.
                methodWithTypes = method.MakeGenericMethod(genericTypesList.ToArray());
                
                if (methodWithTypes == null)
                {
                    throw new Exception("Generic method " + methodName + " not found for type: " + type.ToString());
                }

                object result = methodWithTypes.Invoke(instance, args);
                // Invoke writes ref and out results back into args, so post-execution manipulators
                // see the values the method set.
                manipulators.ForEach(m => m.PostExecutionManipulation(args));
                return result;
            }
            catch
            {
                // A bare rethrow keeps the original stack trace.
                throw;
            }
        }
    }
}
