/*
 * Calls a public static generic method by reflection. The payload holds the declaring Type, the
 * method name, one Type or an array of Types as type arguments, and then the call arguments.
 * Manipulators may adjust the arguments before lookup and see them again after the call. The
 * method is looked up by argument types and then by name alone, closed over the type arguments and
 * invoked with no target.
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
    internal class InvokeGenericStaticMethodHandler : AbstractHandler
    {
        private int requiredParametersCount = 3;
        MethodInfo method;
        MethodInfo methodWithTypes;

        internal override dynamic Process(Command command)
        {
            try
            {
                
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                
                method = null;
                
                // The first item must itself be a Type, not an instance of it. Any other object
                // makes this cast throw InvalidCastException.
                Type type = (Type) command.Payload[0];

                string methodName = (string) command.Payload[1];
                var genericTypesList = new List<Type>();
                // An array is read element by element, so a Type array of int and string closes a
                // method with two type parameters. Any single non-array value is taken as one type
                // argument.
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
                
                // Call arguments are whatever follows the third item; three items mean no
                // arguments.
                object[] args = command.Payload.Length > requiredParametersCount
                    ? command.Payload.Skip(requiredParametersCount).ToArray()
                    : new object[] { };
                
                // Null arguments count as object when matching parameter types.
                Type[] argsType = args.Select(a => a?.GetType() ?? typeof(Object)).ToArray();
                ParameterModifier paramMod = new ParameterModifier();
                manipulators.ForEach(m => m.PreExecutionManipulation(args, argsType, paramMod));
                
                // If the typed lookup misses, the name-only fallback throws
                // AmbiguousMatchException when several public static overloads share the name.
                method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public, null, argsType , null);
                if (method == null)
                {
                    method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
                }

                if (method == null)
                {
                    MethodInfo[] methods = type.GetMethods();
                    var sb = new System.Text.StringBuilder("Method " + methodName + " not found in class " +
                                                           type.Name + ". Available methods:\n");
                    foreach (var mInfo in methods)
                    {
                        sb.AppendLine(mInfo.Name);
                    }
                    throw new Exception(sb.ToString());
                }
                
                // A mismatch between the number of supplied types and the method's generic
                // parameters makes MakeGenericMethod throw ArgumentException.
                methodWithTypes = method.MakeGenericMethod(genericTypesList.ToArray());
                
                if (methodWithTypes == null)
                {
                    throw new Exception("Generic method " + methodName + " not found for type: " + type.ToString());
                }

                // A null target is what Invoke expects for a static method.
                object result = methodWithTypes.Invoke(null, args);
                
                manipulators.ForEach(m => m.PostExecutionManipulation(args));
                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
