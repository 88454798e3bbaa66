using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    /// <summary>
    /// Returns a public static method of the given Type as an Action or Func delegate.
    /// </summary>
    internal class GetStaticMethodAsDelegateHandler : AbstractHandler
    {
        private int requiredParametersCount = 2;
        private MethodInfo method;
        private object[] args;
        internal override object Process(Command command)
        {
            try
            {
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                // The first payload element has to be a Type already, not an instance or a type
                // name.
                Type type = (Type)command.Payload[0];
                var methodName = (string)command.Payload[1];
                args = command.Payload.Length > requiredParametersCount ? command.Payload.Skip(requiredParametersCount).ToArray() : new object[] { };

                // Determine argument types, including null as a special case
                Type[] argsType = new Type[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    // A null argument is matched as object, so only overloads declaring object at
                    // that position are found.
                    if (args[i] == null)
                    {
                        argsType[i] = typeof(object);
                    }
                    else if (args[i] is Type)
                    {
                        argsType[i] = (Type)args[i];
                    }
                    else
                    {
                        argsType[i] = args[i].GetType();
                    }
                }

                // Try to get the method using the exact argument types
                method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public, null, argsType, null);

                // If the exact method is not found, try to find a method that matches based on the number of arguments
                if (method == null)
                {
                    // Fallback by name alone; it throws AmbiguousMatchException when the name has
                    // several static overloads.
                    method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
                    if (method != null)
                    {
                        // Replaced with the method's declared parameter types so that the delegate
                        // type below binds.
                        argsType = method.GetParameters().Select(p => p.ParameterType).ToArray();
                    }
                }

                if (method == null)
                {
                    var availableMethods = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
                    StringBuilder methodsList = new StringBuilder($"Method {methodName} not found in class {type.Name}. Available public static methods:\n");
                    foreach (var m in availableMethods)
                    {
                        var parameters = m.GetParameters();
                        var parametersList = string.Join(", ", parameters.Select(p => $"{p.ParameterType.Name} {p.Name}"));
                        methodsList.AppendLine($"{m.Name}({parametersList})");
                    }
                    throw new ArgumentException(methodsList.ToString());
                }

                Delegate func;
                if (method.ReturnType == typeof(void))
                {
                    // If the method returns void, use an Action with the actual parameter types, or a custom delegate type for by-ref or many parameters
                    func = Delegate.CreateDelegate(Expression.GetDelegateType(argsType.Concat(new Type[] { typeof(void) }).ToArray()), method);
                }
                else
                {
                    // If the method returns a value, use a Func with the actual parameter types and return type, or a custom delegate type
                    func = Delegate.CreateDelegate(Expression.GetDelegateType(argsType.Concat(new Type[] { method.ReturnType }).ToArray()), method);
                }

                return func;
            }
            catch
            {
                throw;
            }
        }
    }
}
