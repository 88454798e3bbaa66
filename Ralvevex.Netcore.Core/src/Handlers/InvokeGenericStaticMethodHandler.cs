/*
 * Invokes a generic static method by reflection. The payload holds the declaring Type, the method
 * name, the generic type arguments (one Type or an array), and then the call arguments. The
 * lookup, generic closing, plugins and manipulators follow the same order as the instance version.
 * The arguments go to Invoke exactly as sent, with no default filling, so the payload must supply
 * every parameter.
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
    internal class InvokeGenericStaticMethodHandler : AbstractDelegateHandler
    {
        private const int _requiredParametersCount = 3;

        internal override object Process(Command command)
        {
            //Command.Payload must have 3 arg:
            //Class which has got the method
            //Name of a Generic method to execute
            //Parameter/-s class
            Validate(command, _requiredParametersCount, GetType().Name);

            var type = (Type) command.Payload[0];
            var methodName = (string) command.Payload[1];

            var genericTypesList = new List<Type>();
            // A lone Type is taken as the only generic argument. An array supplies several, for
            // example [typeof(string), typeof(int)].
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

            // Null arguments are typed as object for the lookup because they carry no runtime
            // type.
            var argsTypes = args.Select(a => a?.GetType() ?? typeof(object)).ToArray();

            var methodModifier = new ParameterModifier();

            ManipulatorsStore.Manipulators.ForEach(m =>
                m.PreExecutionManipulation(args, argsTypes, methodModifier));
            var methodInfoRaw = GetMethodInfo(type, methodName, argsTypes, true);
            var methodInfo = GetMethodInfoWithTypes(methodInfoRaw, genericTypesList, methodName, type);
            ExecutePlugins(type, methodInfo);

            // The target is null because the method is static.
            var result = methodInfo.Invoke(null, args);

            ManipulatorsStore.Manipulators.ForEach(m =>
                m.PostExecutionManipulation(args));
            return result;
        }
    }
}
