/*
 * Builds and compiles a local delegate that stands in for a delegate owned by another runtime. The
 * payload holds the remote delegate's id, the calling runtime as a byte, and then the parameter
 * Types with the return Type last. Each call of the compiled delegate packs the id and its boxed
 * arguments into an InvokeDelegate command and runs it through a new Interpreter over an in-memory
 * connection. If the reply is an Exception command, the delegate throws InvalidOperationException;
 * otherwise it converts the reply's first payload element to the return type.
 */
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;
using Ralvevex.Netcore.Utils.Exceptions;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Ralvevex.Netcore.Utils.ConnectionData;

namespace Ralvevex.Netcore.Core.Handlers
{
    public class PassDelegateHandler : AbstractHandler
    {
        private const int _requiredParametersCount = 1;

        internal override object Process(Command command)
        {
            Validate(command, _requiredParametersCount, GetType().Name);
            string delegateGuid = (string)command.Payload[0];
            // Unboxing works only with the exact boxed type, so Payload[1] must be a boxed byte; a
            // boxed int throws InvalidCastException.
            RuntimeName callingRuntime = (RuntimeName)((byte)command.Payload[1]);
            // Everything after the first two elements is type information. For example, [id,
            // runtime, typeof(int), typeof(string), typeof(bool)] gives parameters (int, string)
            // and return type bool.
            var args = GetParametersFromCommand(command);
            var argsTypes = GetParameterTypes(args);
            var returnType = GetReturnType(args);

            var parameters = CreateParameters(argsTypes);
            var argsArray = CreateArgsArray(delegateGuid, parameters);
            var newCommand = CreateCommand(callingRuntime, argsArray);

            var executeCall = CreateExecuteCall(newCommand);
            var result = Expression.Variable(typeof(Command), "result");
            var exceptionCheck = BuildExceptionCheck(result);

            BlockExpression block;
            // A void delegate ends with the exception check and never reads the reply payload.
            if (returnType == typeof(void))
            {
                block = Expression.Block(new[] { result }, Expression.Assign(result, executeCall), exceptionCheck);
            }
            else
            {
                var response = GetResponse(result);
                var convert = ConvertFirstElement(response, returnType);
                block = Expression.Block(new[] { result }, Expression.Assign(result, executeCall), exceptionCheck, convert);
            }

            var delegateType = CreateDelegateType(parameters, returnType);
            return CompileLambda(delegateType, block, parameters);
        }

        private static object[] GetParametersFromCommand(Command command)
        {
            if (command.Payload.Length <= _requiredParametersCount + 1)
                return Array.Empty<object>();

            return command.Payload.Skip(_requiredParametersCount + 1).ToArray();
        }

        private static Type[] GetParameterTypes(object[] args)
        {
            // The last element is the return type, so at least that one Type must follow the
            // runtime byte.
            var argsTypes = new Type[args.Length - 1];
            for (int i = 0; i < args.Length - 1; i++)
            {
                argsTypes[i] = (Type)args[i];
            }
            return argsTypes;
        }

        private static Type GetReturnType(object[] args)
        {
            return (Type)args[^1];
        }

        private static ParameterExpression[] CreateParameters(Type[] argsTypes)
        {
            return argsTypes.Select(Expression.Parameter).ToArray();
        }

        private static NewArrayExpression CreateArgsArray(string delegateGuid, ParameterExpression[] parameters)
        {
            var guidExpression = Expression.Convert(Expression.Constant(delegateGuid), typeof(string));
            // Each parameter is boxed to object so value types fit the object[] payload, placed
            // after the id.
            var paramExpressions = parameters.Select(p => Expression.Convert(p, typeof(object))).ToArray();
            return Expression.NewArrayInit(typeof(object), new[] { guidExpression }.Concat(paramExpressions));
        }

        private static NewExpression CreateCommand(RuntimeName callingRuntime, NewArrayExpression argsArray)
        {
            return Expression.New(typeof(Command).GetConstructor(new[] { typeof(RuntimeName), typeof(CommandType), typeof(object[]) }),
                Expression.Constant(callingRuntime),
                Expression.Constant(CommandType.InvokeDelegate),
                argsArray);
        }

        private static MethodCallExpression CreateExecuteCall(NewExpression callbackCommand)
        {
            // Execute is located by its exact (Command, IConnectionData) signature.
            var executeMethod = typeof(Interpreter).GetMethod("Execute", new[] { typeof(Command), typeof(IConnectionData) });
            if (executeMethod == null)
            {
                throw new MethodNotFoundException($"Method not found for Command: {callbackCommand}");
            }

            // These constructors sit inside the expression tree, so a fresh Interpreter and
            // InMemoryConnectionData are created on every call of the compiled delegate, not once
            // when it is built.
            var inMemoryConstructor = Expression.New(typeof(InMemoryConnectionData).GetConstructor(Type.EmptyTypes)!);
            return Expression.Call(
                Expression.New(typeof(Interpreter)),
                executeMethod,
                callbackCommand,
                inMemoryConstructor);
        }

        private static ConditionalExpression BuildExceptionCheck(ParameterExpression result)
        {
            // Only the reply's CommandType is inspected. The exception payload is not read, so the
            // thrown message is always the same fixed text.
            var checkCommandType = Expression.Equal(Expression.Property(result, "CommandType"), Expression.Constant(CommandType.Exception));
            var throwInvalidOp = Expression.Throw(
                Expression.New(typeof(InvalidOperationException).GetConstructor(new[] { typeof(string) })!,
                    Expression.Constant("Error while invoking delegate")));
            return Expression.IfThen(checkCommandType, throwInvalidOp);
        }

        private static MemberExpression GetResponse(ParameterExpression result)
        {
            return Expression.Property(result, "Payload");
        }

        private static UnaryExpression ConvertFirstElement(MemberExpression response, Type returnType)
        {
            // The result is element 0 of the reply payload. Converting from object to a value type
            // unboxes, which throws InvalidCastException at call time if the element's type
            // differs.
            var firstElement = Expression.ArrayIndex(response, Expression.Constant(0));
            if (returnType == typeof(void))
            {
                return Expression.Convert(Expression.Constant(null), typeof(object));
            }
            return Expression.Convert(firstElement, returnType);
        }

        private static Type CreateDelegateType(ParameterExpression[] parameters, Type returnType)
        {
            
            // GetDelegateType returns a Func or Action type when one fits, with a void return
            // producing Action, and otherwise creates a custom delegate type.
            return Expression.GetDelegateType(parameters.Select(p => p.Type).Concat(new[] { returnType }).ToArray());
        }

        private static Delegate CompileLambda(Type delegateType, BlockExpression block, ParameterExpression[] parameters)
        {
            // The lambda's parameter list is the same ParameterExpression instances that the
            // argument array reads from.
            return Expression.Lambda(delegateType, block, parameters).Compile();
        }
    }
}
