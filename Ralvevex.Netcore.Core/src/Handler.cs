/*
 * Maps each CommandType to one handler instance and turns each incoming Command into a response
 * Command. HandleCommand dispatches to the registered handler, which resolves nested commands
 * before it processes the command. Results that are null or of a simple built-in type go back by
 * value. Any other object is stored in the reference cache, and only its id is returned.
 * Exceptions raised along the way become serialized exception responses instead of escaping, and
 * AbstractHandler republishes the manipulators list as a public static field.
 */
using System;
using System.Collections.Generic;
using Ralvevex.Clr.Core;
using Ralvevex.Netcore.Core.ReferenceCaches;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class Handler {

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so registering a second handler for an
        /// existing CommandType makes the constructor fail.
        /// </summary>
        internal Dictionary<CommandType, AbstractHandler> handlers { get; }=
            new Dictionary<CommandType, AbstractHandler>();

        /// <summary>
        /// Holds the RefOut and JNull manipulators, in that order.
        /// </summary>
        internal List<IManipulator> manipulators { get; }= new List<IManipulator>();


        /// <summary>
        /// Each Handler builds its own set of handler instances. Nested commands, however, are
        /// dispatched through the separate Handler that AbstractHandler's static initializer
        /// creates, not through this one.
        /// </summary>
        public Handler() {
            handlers.Add(CommandType.Value, new ValueHandler());
            handlers.Add(CommandType.LoadLibrary, new Handlers.LoadLibraryHandler());
            handlers.Add(CommandType.InvokeStaticMethod, new Handlers.InvokeStaticMethodHandler());
            handlers.Add(CommandType.GetStaticField, new GetStaticFieldHandler());
            handlers.Add(CommandType.SetStaticField, new SetStaticFieldHandler());
            handlers.Add(CommandType.CreateClassInstance, new Handlers.CreateClassInstanceHandler());
            handlers.Add(CommandType.GetType, new GetTypeHandler());
            handlers.Add(CommandType.Reference, new ResolveInstanceHandler());
            handlers.Add(CommandType.Cast, new Handlers.CastHandler());
            handlers.Add(CommandType.OptimizedRoutingCommand, new Handlers.OptimizedRouteHandler());
            handlers.Add(CommandType.InvokeInstanceMethod, new Handlers.InvokeInstanceMethodHandler());
            handlers.Add(CommandType.GetInstanceField, new GetInstanceFieldHandler());
            handlers.Add(CommandType.SetInstanceField, new SetInstanceFieldHandler());
            handlers.Add(CommandType.DestructReference, new Handlers.DestructReferenceHandler());
            handlers.Add(CommandType.ArrayGetItem, new Handlers.ArrayGetItemHandler());
            handlers.Add(CommandType.ArrayGetSize, new Handlers.ArrayGetSizeHandler());
            handlers.Add(CommandType.ArrayGetRank, new Handlers.ArrayGetRankHandler());
            handlers.Add(CommandType.ArraySetItem, new Handlers.ArraySetItemHandler());
            handlers.Add(CommandType.Array, new Handlers.ArrayHandler());
            handlers.Add(CommandType.InvokeGenericStaticMethod, new Handlers.InvokeGenericStaticMethodHandler());
            handlers.Add(CommandType.InvokeGenericMethod, new Handlers.InvokeGenericMethodHandler());
            handlers.Add(CommandType.GetEnumItem, new GetEnumItemHandler());
            handlers.Add(CommandType.GetEnumName, new GetEnumNameHandler());
            handlers.Add(CommandType.GetEnumValue, new GetEnumValueHandler());
            handlers.Add(CommandType.CreateRef, new Handlers.CreateRefHandler());
            handlers.Add(CommandType.CreateOut, new Handlers.CreateOutHandler());
            handlers.Add(CommandType.GetRefValue, new GetRefValueHandler());
            handlers.Add(CommandType.EnableNamespace, new Handlers.EnableNamespaceHandler());
            handlers.Add(CommandType.EnableType, new Handlers.EnableTypeHandler());
            handlers.Add(CommandType.CreateNull, new Handlers.CreateNullHandler());
            handlers.Add(CommandType.InvokeDelegate, new InvokeDelegateHandler());
            handlers.Add(CommandType.ConvertType, new Handlers.ConvertTypeHandler());
            handlers.Add(CommandType.AddEventListener, new Handlers.AddEventListenerHandler());
            handlers.Add(CommandType.PassDelegate, new PassDelegateHandler());
            handlers.Add(CommandType.GetInstanceMethodAsDelegate, new GetInstanceMethodAsDelegateHandler());
            handlers.Add(CommandType.GetStaticMethodAsDelegate, new GetStaticMethodAsDelegateHandler());
            handlers.Add(CommandType.GetAsyncOperationResult, new Handlers.GetAsyncOperationResultHandler());
            handlers.Add(CommandType.RegisterForUpdate, new Handlers.RegisterForUpdateHandler());
            handlers.Add(CommandType.Plugin, new Handlers.PluginWrapperHandler());
            handlers.Add(CommandType.ArrayReference, new Handlers.ArrayReferenceHandler());
            handlers.Add(CommandType.AsKwargs, new Handlers.AsKwargsHandler());
            handlers.Add(CommandType.Exception, new Handlers.ExceptionHandler());
            handlers.Add(CommandType.GenerateLib, new Handlers.GenerateLibHandler());
            handlers.Add(CommandType.InvokeGlobalFunction, new Handlers.InvokeGlobalFunctionHandler());

            manipulators.Add(new RefOutManipulator());
            manipulators.Add(new JNullManipulator());
        }

        public Command HandleCommand(Command command) {
            try
            {
                // RetrieveArray carries a Reference command in slot 0. Whatever the Reference
                // handler returns is cast to Array and sent back by value in an array response,
                // instead of as a new reference.
                if (command.CommandType == CommandType.RetrieveArray) {
                    return Command.CreateArrayResponse((Array) handlers[CommandType.Reference].HandleCommand((Command) command.Payload[0]), command.RuntimeName);
                }
                // A CommandType with no registered handler makes the indexer throw
                // KeyNotFoundException, and the catch below turns that into an exception response
                // like any other failure.
                var response = handlers[command.CommandType].HandleCommand(command);
                return ParseResponse(response, command.RuntimeName);
            }
            catch (Exception e)
            {
                try
                {

                    // Calls made through reflection, such as Activator.CreateInstance, wrap the
                    // thrown exception in TargetInvocationException. The inner exception, when
                    // present, is therefore the one reported, and only one level is unwrapped.
                    if (e.InnerException != null)
                    {
                        return ExceptionSerializer.serializeException(e.InnerException, command);
                    }
                    return ExceptionSerializer.serializeException(e, command);
                }
                catch (Exception t)
                {
                    // If serializing the original exception fails, the serializer's own failure is
                    // reported with the same one-level unwrapping. A failure at this point escapes
                    // HandleCommand.
                    if (t.InnerException != null)
                    {
                        return ExceptionSerializer.serializeException(t.InnerException, command);
                    }
                    return ExceptionSerializer.serializeException(t, command);
                }
                
            }
        }

        /// <summary>
        /// For example, 42 or "abc" goes back as a value, while a List&lt;int&gt;, an array, a
        /// DateTime or any other object is cached and sent as its reference id.
        /// </summary>
        private Command ParseResponse(object response, RuntimeName runtime) {
            if (IsResponseSimpleType(response) || IsResponseNull(response)) {
                return Command.CreateResponse(response, runtime);
                
            }
            return Command.CreateReference(ReferencesCacheStore.Instance.CacheReference(response),
                runtime);
        }
        
        /// <summary>
        /// Each is-test matches the exact boxed type, so a boxed enum does not count as an int here
        /// and enum results are returned by reference.
        /// </summary>
        private bool IsResponseSimpleType(object response) {
            return response is string || 
                   response is int || 
                   response is bool || 
                   response is float || 
                   response is byte || 
                   response is char || 
                   response is long || 
                   response is double || 
                   response is ulong || 
                   response is uint || 
                   response is sbyte || 
                   response is short || 
                   response is ushort ||
                   response is decimal;
        }

        private bool IsResponseNull(object response)
        {
            return response == null;
        }
    }
}
