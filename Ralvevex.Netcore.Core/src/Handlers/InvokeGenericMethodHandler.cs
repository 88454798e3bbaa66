/*
 * Invokes a generic instance method by reflection. The payload holds the target instance, the
 * method name, the generic type arguments (one Type or an array of Types), and then the call
 * arguments. GetMethodInfo finds the method from the arguments' runtime types, and
 * GetMethodInfoWithTypes closes it over the generic types. Plugins then run, and manipulators see
 * the arguments before the lookup and after the call. AdjustArgs pads missing optional arguments
 * before Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;
using Ralvevex.Netcore.Utils.ConnectionData;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class InvokeGenericMethodHandler : AbstractDelegateHandler
    {
        private const int _requiredParametersCount = 3;

        internal override object Process(Command command)
        {
            Validate(command, _requiredParametersCount, GetType().Name);

            var instance = command.Payload[0];
            var type = instance.GetType();
            var methodName = (string) command.Payload[1];

            var genericTypesList = new List<Type>();
            // A lone Type is accepted in place of an array. For example, Payload[2] = typeof(int)
            // yields the generic list [int].
            var thirdElementArray = command.Payload[2] as Array;

            if (thirdElementArray != null)
            {
                for (var i = 0; i < thirdElementArray.Length; i++)
                {
                    genericTypesList.Add((Type) thirdElementArray.GetValue(i));
                }
            }
            else
            {
                genericTypesList.Add((Type) command.Payload[2]);
            }

            var args = command.Payload.Length > _requiredParametersCount
                ? command.Payload.Skip(_requiredParametersCount).ToArray()
                : Array.Empty<object>();
            // A null argument has no runtime type, so typeof(object) stands in for its slot in the
            // lookup.
            var argsTypes = args.Select(a => a?.GetType() ?? typeof(object)).ToArray();

            var methodModifier = new ParameterModifier();
            // Manipulators receive args, argsTypes and the modifier before GetMethodInfo reads
            // argsTypes.
            ManipulatorsStore.Manipulators.ForEach(m =>
                m.PreExecutionManipulation(args, argsTypes, methodModifier));
            var methodInfoRaw = GetMethodInfo(type, methodName, argsTypes);
            var methodInfo = GetMethodInfoWithTypes(methodInfoRaw, genericTypesList, methodName, type);
            ExecutePlugins(type, methodInfo);

            args = AdjustArgs(methodInfo, args);

            var result = methodInfo.Invoke(instance, args);

            ManipulatorsStore.Manipulators.ForEach(m =>
                m.PostExecutionManipulation(args));
            return result;
        }

        private static object[] AdjustArgs(MethodInfo method, object[] providedArgs)
        {
            var methodParams = method.GetParameters();
            // Surplus arguments are passed through unchanged, and Invoke then rejects a count
            // mismatch.
            if (providedArgs.Length >= methodParams.Length)
                return providedArgs; // All args provided or more than required

            // Trailing parameters are filled in order. For M(int a, int b = 5), args [1] becomes
            // [1, 5], while empty args throws for a.
            var allArgs = new object[methodParams.Length];

            for (int i = 0; i < methodParams.Length; i++)
            {
                if (i < providedArgs.Length)
                {
                    allArgs[i] = providedArgs[i];
                }
                else if (methodParams[i].IsOptional)
                {
                    allArgs[i] = methodParams[i].DefaultValue;
                }
                else
                {
                    throw new ArgumentException(
                        $"Missing non-optional parameter '{methodParams[i].Name}' of type '{methodParams[i].ParameterType.Name}'");
                }
            }

            return allArgs;
        }
    }
}
