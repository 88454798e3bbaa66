/*
 * Calls a public static method of the Type given as the first payload item, with the method name
 * second and the rest as arguments. Manipulators may change the arguments, their types and the
 * parameter modifier before lookup, and see the arguments again after the call. The method is
 * found by argument types first, then by name alone, and invoked with no target.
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
    internal class InvokeStaticMethodHandler : AbstractHandler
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
                
                // The first item must be a Type; any other value makes this cast throw
                // InvalidCastException.
                Type type = (Type) command.Payload[0];

                string methodName = (string) command.Payload[1];
                object[] args = command.Payload.Length > requiredParametersCount
                    ? command.Payload.Skip(requiredParametersCount).ToArray()
                    : new object[] { };
                // A null argument is matched as object, since it has no runtime type.
                Type[] argsType = args.Select(a => a?.GetType() ?? typeof(Object)).ToArray();
                
                ParameterModifier paramMod = new ParameterModifier();
                manipulators.ForEach(m => m.PreExecutionManipulation(args, argsType, paramMod));
                
                // This lookup also passes the ParameterModifier the manipulators may have filled,
                // alongside the argument types.
                method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public, null, argsType , new[]{paramMod});
                if (method == null)
                {
                    // The name-only fallback throws AmbiguousMatchException when several public
                    // static overloads share the name.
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

                // Invoke writes ref and out values back into args, so the post-execution
                // manipulators see them.
                object result = method.Invoke(null, args);
                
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
