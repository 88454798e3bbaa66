using System;
using System.Collections.Generic;
using Ralvevex.Netcore.Core.ReferenceCache;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class Handler {

        internal Dictionary<CommandType, AbstractHandler> handlers { get; }=
            new Dictionary<CommandType, AbstractHandler>();

        internal List<IManipulator> manipulators { get; }= new List<IManipulator>();


        public Handler() {
            handlers.Add(CommandType.Value, new ValueHandler());
            handlers.Add(CommandType.LoadLibrary, new LoadLibraryHandler());
            handlers.Add(CommandType.InvokeStaticMethod, new InvokeStaticMethodHandler());
            handlers.Add(CommandType.GetStaticField, new GetStaticFieldHandler());
            handlers.Add(CommandType.SetStaticField, new SetStaticFieldHandler());
            handlers.Add(CommandType.CreateClassInstance, new CreateClassInstanceHandler());
            handlers.Add(CommandType.GetType, new GetTypeHandler());
            handlers.Add(CommandType.Reference, new ResolveInstanceHandler());
            handlers.Add(CommandType.Cast, new CastHandler());
            handlers.Add(CommandType.OptimizedRoutingCommand, new OptimizedRouteHandler());
            handlers.Add(CommandType.InvokeInstanceMethod, new InvokeInstanceMethodHandler());
            handlers.Add(CommandType.GetInstanceField, new GetInstanceFieldHandler());
            handlers.Add(CommandType.SetInstanceField, new SetInstanceFieldHandler());
            handlers.Add(CommandType.DestructReference, new DestructReferenceHandler());
            handlers.Add(CommandType.ArrayGetItem, new ArrayGetItemHandler());
            handlers.Add(CommandType.ArrayGetSize, new ArrayGetSizeHandler());
            handlers.Add(CommandType.ArrayGetRank, new ArrayGetRankHandler());
            handlers.Add(CommandType.ArraySetItem, new ArraySetItemHandler());
            handlers.Add(CommandType.Array, new ArrayHandler());
            handlers.Add(CommandType.InvokeGenericStaticMethod, new InvokeGenericStaticMethodHandler());
            handlers.Add(CommandType.InvokeGenericMethod, new InvokeGenericMethodHandler());
            handlers.Add(CommandType.GetEnumItem, new GetEnumItemHandler());
            handlers.Add(CommandType.GetEnumName, new GetEnumNameHandler());
            handlers.Add(CommandType.GetEnumValue, new GetEnumValueHandler());
            handlers.Add(CommandType.CreateRef, new CreateRefHandler());
            handlers.Add(CommandType.CreateOut, new CreateOutHandler());
            handlers.Add(CommandType.GetRefValue, new GetRefValueHandler());
            handlers.Add(CommandType.EnableNamespace, new EnableNamespaceHandler());
            handlers.Add(CommandType.EnableType, new EnableTypeHandler());
            handlers.Add(CommandType.CreateNull, new CreateNullHandler());

            manipulators.Add(new RefOutManipulator());
            manipulators.Add(new JNullManipulator());
        }

        public Command HandleCommand(Command command) {
            try
            {
                if (command.CommandType == CommandType.RetrieveArray) {
                    return Command.CreateArrayResponse((Array) handlers[CommandType.Reference].HandleCommand((Command) ((object[])command.Payload)[0]), command.RuntimeName);
                }
                var response = handlers[command.CommandType].HandleCommand(command);
                return ParseResponse(response, command.RuntimeName);
            }
            catch (Exception e)
            {
                try
                {

                    if (e.InnerException != null)
                    {
                        return ExceptionSerializer.serializeException(e.InnerException, command);
                    }
                    return ExceptionSerializer.serializeException(e, command);
                }
                catch (Exception t)
                {
                    if (t.InnerException != null)
                    {
                        return ExceptionSerializer.serializeException(t.InnerException, command);
                    }
                    return ExceptionSerializer.serializeException(t, command);
                }
                
            }
        }

        private Command ParseResponse(object response, RuntimeName runtime) {
            if (IsResponseSimpleType(response) || IsResponseNull(response)) {
                return Command.CreateResponse(response, runtime);
                
            }
            return Command.CreateReference(Core.ReferenceCache.ReferencesCache.GetInstance().CacheReference(response),
                runtime);
        }
        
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
