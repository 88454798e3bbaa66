/*
 * Invokes a non-generic static method by reflection. The payload holds the declaring Type, the
 * method name, and then optional arguments. Manipulators run before the lookup and after the call,
 * and plugins run after the lookup. Missing trailing optional parameters are filled with their
 * defaults. This handler also passes the manipulated ParameterModifier into GetMethodInfo.
 */
using System;
using System.Linq;
using System.Reflection;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;
using Ralvevex.Netcore.Utils.ConnectionData;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class InvokeStaticMethodHandler : AbstractDelegateHandler
    {
        private const int _requiredParametersCount = 2;

        internal override object Process(Command command)
        {
            //Command.Payload must have 2 arg:
            //Class which has got the method
            //Name of a method to execute
            //And optional argument/-s
            Validate(command, _requiredParametersCount, GetType().Name);

            var type = (Type) command.Payload[0];
            var methodName = (string) command.Payload[1];

            var args = command.Payload.Length > _requiredParametersCount
                ? command.Payload.Skip(_requiredParametersCount).ToArray()
                : Array.Empty<object>();

            // Null arguments map to typeof(object) because they have no runtime type to report.
            var argsType = args.Select(a => a?.GetType() ?? typeof(object)).ToArray();
            var methodModifier = new ParameterModifier();

            ManipulatorsStore.Manipulators.ForEach(m =>
                m.PreExecutionManipulation(args, argsType, methodModifier));
            // The modifier that the manipulators received is handed to the lookup along with the
            // argument types.
            var methodInfo = GetMethodInfo(type, methodName, argsType, new[] {methodModifier}, true);
            ExecutePlugins(type, methodInfo);

            var parameters = methodInfo.GetParameters();

            // For Max(int a, int b = 0), args [7] becomes [7, 0]. A missing parameter without a
            // default throws an ArgumentException naming it.
            if (args.Length < parameters.Length)
            {
                var argsList = new object[parameters.Length];
                Array.Copy(args, argsList, args.Length);

                // Pass DefaultValue for rest params
                for (var i = args.Length; i < parameters.Length; i++)
                {
                    if (parameters[i].IsOptional)
                    {
                        argsList[i] = parameters[i].DefaultValue;
                    }
                    else
                    {
                        throw new ArgumentException(
                            $"Missing non-optional parameter '{parameters[i].Name}' of type '{parameters[i].ParameterType.Name}'");
                    }
                }

                args = argsList;
            }

            // The target is null because the method is static.
            var result = methodInfo.Invoke(null, args);

            ManipulatorsStore.Manipulators.ForEach(m =>
                m.PostExecutionManipulation(args));
            return result;
        }
    }
}
