using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    /// <summary>
    /// Returns a public instance method bound to the given object as an Action or Func delegate.
    /// </summary>
    internal class GetInstanceMethodAsDelegateHandler : AbstractHandler
    {
        private int requiredParametersCount = 2;
        private MethodInfo method;
        private object[] args;
        private object instance;
        internal override object Process(Command command)
        {
            try
            {
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                // The payload is the instance, the method name, then optional arguments or Type
                // values that pick an overload.
                instance = command.Payload[0];
                var type = instance.GetType();
                var methodName = (string)command.Payload[1];
                // With only two payload elements there are no arguments, so the lookup matches a
                // parameterless overload first.
                args = command.Payload.Length > requiredParametersCount ? command.Payload.Skip(requiredParametersCount).ToArray() : new object[] { };

                // Determine argument types, including null as a special case
                Type[] argsType = new Type[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    // A null argument carries no type, so it is matched as object, which finds
                    // only overloads declaring object there.
                    if (args[i] == null)
                    {
                        argsType[i] = typeof(object);
                    }
                    else if (args[i] is Type)
                    {
                        // A Type given as an argument names the parameter type itself, letting the
                        // caller choose an overload without a value.
                        argsType[i] = (Type)args[i];
                    }
                    else
                    {
                        argsType[i] = args[i].GetType();
                    }
                }

                var modifier = new ParameterModifier { };

                // Manipulators run before lookup so they can change the arguments, the types or
                // the modifier used in the match.
                manipulators.ForEach(m =>
                {
                    m.PreExecutionManipulation(args, argsType, modifier);
                });

                // Try to get the method using the exact argument types
                method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, argsType, new[] { modifier });

                // If the exact method is not found, try to find a method that matches based on the number of arguments
                if (method == null)
                {
                    // This lookup throws AmbiguousMatchException when the name has more than one
                    // public instance overload.
                    method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
                    if (method != null)
                    {
                        // The delegate type has to follow the method's own signature, not the
                        // types the caller sent.
                        argsType = method.GetParameters().Select(p => p.ParameterType).ToArray();
                    }
                }

                if (method == null)
                {
                    var availableMethods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public);
                    StringBuilder methodsList = new StringBuilder($"Method {methodName} not found in class {type.Name}. Available instance public methods:\n");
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
                    func = Delegate.CreateDelegate(Expression.GetDelegateType(argsType.Concat(new Type[] { typeof(void) }).ToArray()), instance, method);
                }
                else
                {
                    // If the method returns a value, use FuncType with the actual parameter types and return type
                    Type delegateType = Expression.GetDelegateType(argsType.Concat(new Type[] { method.ReturnType }).ToArray());
                    // Delegate types with more parameters than Func supports come back from
                    // GetDelegateType as custom types, which this path accepts.
                    func = method.CreateDelegate(delegateType, instance);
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
