/*
 * Finds public methods by reflection for the handlers that invoke them, and runs the current
 * thread's receiving plugins. Every GetMethodInfo overload ends in the five-argument one. It first
 * tries an exact signature match, then the first method of that name that TakesArguments accepts,
 * and if neither exists it throws MissingMethodException listing the public methods of the
 * requested kind. GetMethodInfoWithTypes closes a generic definition over given type arguments.
 * The class holds no instance state; the plugin context is kept per thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Ralvevex.Netcore.Plugins.ExecutionContexts;

namespace Ralvevex.Netcore.Core.Handlers.Abstracts
{
    /// <summary>
    /// Method lookup and plugin execution shared by the handlers that invoke methods.
    /// </summary>
    public abstract class AbstractDelegateHandler : AbstractHandler
    {
        protected static MethodInfo GetMethodInfo(Type type, string methodName, Type[] argsTypes)
        {
            // Without isStatic only public instance methods are searched, so a static method of
            // that name is reported missing.
            return GetMethodInfo(type, methodName, argsTypes, false);
        }

        protected static MethodInfo GetMethodInfo(Type type, string methodName, Type[] argsTypes, bool isStatic)
        {
            return GetMethodInfo(type, methodName, argsTypes, null, isStatic);
        }

        /// <summary>
        /// The method whose parameter types are exactly argsTypes, else one of that name whose
        /// parameters take the given arguments with the rest optional; the caller fills the
        /// defaults.
        /// </summary>
        protected static MethodInfo GetMethodInfo(Type type, string methodName, Type[] argsTypes, ParameterModifier[] modifiers, bool isStatic)
        {
            var bindingFlags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            // The fallback takes the first match in GetMethods order, so when two overloads both
            // accept the arguments, this code does not decide which one is chosen.
            var method = type.GetMethod(methodName, bindingFlags, null, argsTypes, modifiers) ??
                         type.GetMethods(bindingFlags).FirstOrDefault(m => m.Name == methodName && TakesArguments(m.GetParameters(), argsTypes));
            if (method != null)
            {
                return method;
            }

            // The message lists the name and parameters of each public method of the searched
            // kind, one per line.
            var methodsList = new StringBuilder($"Method {methodName} not found in class {type.Name}. Available {(isStatic ? "static" : "instance")} public methods:\n");
            foreach (var m in type.GetMethods(bindingFlags))
            {
                methodsList.AppendLine($"{m.Name}({string.Join(", ", m.GetParameters().Select(p => $"{p.ParameterType.Name} {p.Name}"))})");
            }
            throw new MissingMethodException(methodsList.ToString());
        }

        protected static MethodInfo GetMethodInfoWithTypes(MethodInfo method, List<Type> genericTypes, string methodName, Type type)
        {
            if (!method.IsGenericMethodDefinition)
            {
                throw new ArgumentException($"Method {methodName} in class {type.Name} is not generic.");
            }
            // MakeGenericMethod throws ArgumentException when the number of type arguments differs
            // from the definition's generic parameters.
            return method.MakeGenericMethod(genericTypes.ToArray());
        }

        /// <summary>
        /// Runs the receiving plugins that the last Plugin command on this thread set up.
        /// </summary>
        protected static void ExecutePlugins(Type type, MethodInfo method)
        {
            var context = ReceivingPluginsExecutionContextRegistry.GetContext();
            // No Plugin command has run on this thread, so the call proceeds without plugins.
            if (context == null)
            {
                return;
            }
            foreach (var plugin in context.PluginImplementations)
            {
                plugin.Execute(context.PluginPayload, type, method);
            }
        }

        private static bool TakesArguments(ParameterInfo[] parameters, Type[] argsTypes)
        {
            // Every parameter past the given arguments must be optional: for M(int a, string b =
            // "x"), argument types [int] pass, while an empty list fails because a is required.
            if (parameters.Length < argsTypes.Length || parameters.Skip(argsTypes.Length).Any(p => !p.IsOptional))
            {
                return false;
            }
            for (var i = 0; i < argsTypes.Length; i++)
            {
                var parameterType = parameters[i].ParameterType;
                var argType = argsTypes[i];
                // RefOutManipulator sends ref and out arguments as by-ref types, so when both
                // sides are by-ref their element types are compared, for example int& against
                // int&.
                if (parameterType.IsByRef && argType.IsByRef)
                {
                    parameterType = parameterType.GetElementType();
                    argType = argType.GetElementType();
                }
                // A null argument arrives typed as object; a generic parameter takes any argument.
                if (!parameterType.IsAssignableFrom(argType) && !parameterType.ContainsGenericParameters &&
                    !(argType == typeof(object) && !parameterType.IsValueType))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
