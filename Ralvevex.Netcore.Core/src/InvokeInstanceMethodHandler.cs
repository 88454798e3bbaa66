/*
 * Calls a public instance method on the object given as the first payload item, with the method
 * name second and any remaining items as arguments. Manipulators may adjust the arguments and
 * their types before lookup and see them again after the call. The method is found by argument
 * types first, then by name alone, and its return value is passed back unchanged; a void method
 * yields null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    internal class InvokeInstanceMethodHandler : AbstractHandler
    {
        private int requiredParametersCount = 2;
        MethodInfo method;

        internal override dynamic Process(Command command)
        {
            try
            {
                
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                
                method = null;

                // A null target throws NullReferenceException here, because the method is looked
                // up on the object's runtime type.
                object instance = command.Payload[0];
                Type type = instance.GetType();

                string methodName = (string) command.Payload[1];
                // With exactly two items the call takes no arguments. For example, payload (obj,
                // "Add", 3) calls Add with the single argument 3.
                object[] args = command.Payload.Length > requiredParametersCount
                    ? command.Payload.Skip(requiredParametersCount).ToArray()
                    : new object[] { };
                Type[] argsType = args.Select(a => a?.GetType() ?? typeof(Object)).ToArray();

                ParameterModifier paramMod = new ParameterModifier();
                manipulators.ForEach(m => m.PreExecutionManipulation(args, argsType, paramMod));
                
                // The name-only fallback throws AmbiguousMatchException when more than one public
                // instance overload has that name.
                method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, argsType , null);
                if (method == null)
                {
                    method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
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

                // Invoke writes ref and out values back into args before the manipulators run
                // again.
                object result = method.Invoke(instance, args);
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
