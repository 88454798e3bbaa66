/*
 * Invokes a non-generic instance method by reflection. The payload holds the instance, the method
 * name, and then the arguments. GetMethodInfo matches on the arguments' runtime types, with object
 * used for null. Manipulators see the arguments before the lookup and after the call, and plugins
 * run between the lookup and the invocation. Missing trailing optional parameters take their
 * declared defaults.
 */
using System;
using System.Linq;
using System.Reflection;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class InvokeInstanceMethodHandler : AbstractDelegateHandler
    {
        private const int _requiredParametersCount = 2;

        internal override object Process(Command command)
        {
            Validate(command, _requiredParametersCount, GetType().Name);

            var instance = command.Payload[0];
            var type = instance.GetType();
            var methodName = (string) command.Payload[1];

            var args = command.Payload.Length > _requiredParametersCount
                ? command.Payload.Skip(_requiredParametersCount).ToArray()
                : Array.Empty<object>();
            // A null argument cannot report its type, so object is used in its place.
            var argsType = args.Select(a => a?.GetType() ?? typeof(object)).ToArray();
            var methodModifier = new ParameterModifier();

            ManipulatorsStore.Manipulators.ForEach(m =>
                m.PreExecutionManipulation(args, argsType, methodModifier));
            var methodInfo = GetMethodInfo(type, methodName, argsType);
            ExecutePlugins(type, methodInfo);

            var parametersInfo = methodInfo.GetParameters();
            // For Foo(string s, int n = 3), args ["x"] becomes ["x", 3]. A missing required
            // parameter throws before anything is invoked.
            if (args.Length < parametersInfo.Length)
            {
                var argsFilled = new object[parametersInfo.Length];
                Array.Copy(args, argsFilled, args.Length);

                // Pass DefaultValue for rest params
                for (var i = args.Length; i < parametersInfo.Length; i++)
                {
                    if (parametersInfo[i].IsOptional)
                    {
                        argsFilled[i] = parametersInfo[i].DefaultValue;
                    }
                    else
                    {
                        throw new ArgumentException(
                            $"Missing non-optional parameter '{parametersInfo[i].Name}' of type '{parametersInfo[i].ParameterType.Name}'");
                    }
                }

                args = argsFilled;
            }

            var result = methodInfo.Invoke(instance, args);

            // Post-manipulation gets the padded array, which MethodInfo.Invoke has already updated
            // with any ref or out values.
            ManipulatorsStore.Manipulators.ForEach(m =>
                m.PostExecutionManipulation(args));
            return result;
        }
    }
}
