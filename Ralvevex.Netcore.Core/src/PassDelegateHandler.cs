/*
 * Builds a delegate that, when invoked, sends its arguments back to the calling runtime as a
 * Callback command. Process chains the helpers into an expression tree: an object array holding
 * the id and the boxed arguments, a new Command, and a call to Interpreter.Execute with in-memory
 * connection data. For a non-void return type, element 0 of the response payload is cast to that
 * type. The compiled lambda is returned.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    public class PassDelegateHandler : AbstractHandler
    {
        private int requiredParametersCount = 1;

        internal override object Process(Command command)
        {
            try
            {
                ValidateCommand(command);
                var delegateGuid = (string)command.Payload[0];
                // Payload[1] arrives as a boxed int. It must be unboxed as int before narrowing to
                // byte, because unboxing a boxed int directly as byte throws InvalidCastException.
                var callingRuntime = (RuntimeName)(byte)(int)command.Payload[1];
                var args = GetParametersFromCommand(command);
                var argsTypes = GetParameterTypes(args);
                var returnType = GetReturnType(args);
                var parameters = CreateParameters(argsTypes);
                var argsArray = CreateArgsArray(delegateGuid, parameters);
                var callbackCommand = CreateCommand(callingRuntime, argsArray);
                var executeCall = CreateExecuteCall(callbackCommand);
                // For a void return type, the block just runs the Execute call and discards the
                // response.
                var block = Expression.Block(executeCall);
                if (returnType != typeof(void))
                {
                    var response = GetResponse(executeCall);
                    var firstElement = ConvertFirstElement(response, returnType);
                    // The new block still runs the Execute call exactly once, because it is nested
                    // inside the Payload access that firstElement converts.
                    block = Expression.Block(firstElement);
                }
                var delegateType = CreateDelegateType(parameters, returnType);
                return CompileLambda(delegateType, block, parameters);
            }
            catch
            {
                throw;
            }
        }

        private void ValidateCommand(Command command)
        {
            if (command.Payload.Length < requiredParametersCount)
            {
                throw new ArgumentException(GetType().Name + " parameters mismatch");
            }
        }

        private object[] GetParametersFromCommand(Command command)
        {
            // Skips the id and the runtime; the remaining elements are Type objects describing the
            // signature.
            return command.Payload.Length > 2 ? command.Payload.Skip(2)
                .ToArray() : new object[] { };
        }

        private Type[] GetParameterTypes(object[] args)
        {
            // The last element is the return type and is excluded. For example, the payload ["id",
            // 1, typeof(int), typeof(string), typeof(bool)] gives argsTypes [int, string] and
            // return type bool, which yields a Func<int, string, bool>.
            var argsTypes = new Type[args.Length - 1];
            for (var i = 0; i < args.Length - 1; i++)
            {
                argsTypes[i] = (Type)args[i];
            }
            return argsTypes;
        }

        private Type GetReturnType(object[] args)
        {
            return (Type)args[args.Length - 1];
        }

        private ParameterExpression[] CreateParameters(Type[] argsTypes)
        {
            return argsTypes.Select(Expression.Parameter).ToArray();
        }

        private NewArrayExpression CreateArgsArray(string delegateGuid, ParameterExpression[] parameters)
        {
            var guidConstant = Expression.Convert(Expression.Constant(delegateGuid), typeof(string));
            // Value-type arguments are boxed so they fit the object array, and the id comes first,
            // so the receiver sees [id, arg1, arg2, ...].
            var parameterExpressions = parameters.Select(p => Expression.Convert(p, typeof(object))).ToArray();
            return Expression.NewArrayInit(typeof(object), new[] { guidConstant }.Concat(parameterExpressions));
        }

        private NewExpression CreateCommand(RuntimeName callingRuntime, NewArrayExpression argsArray)
        {
            return Expression.New(typeof(Command).GetConstructor(new[] { typeof(RuntimeName), typeof(CommandType), typeof(object[]) }),
                Expression.Constant(callingRuntime), Expression.Constant(CommandType.Callback), argsArray);
        }

        private MethodCallExpression CreateExecuteCall(NewExpression callbackCommand)
        {
            // Every call of the compiled delegate constructs a new Interpreter and a new
            // InMemoryConnectionData, so no interpreter state carries over between calls.
            var newInterpreter = Expression.New(typeof(Interpreter).GetConstructor(Type.EmptyTypes));
            var executeMethod = typeof(Interpreter).GetMethod("Execute", new[] { typeof(Command), typeof(Ralvevex.Netcore.Utils.ConnectionData.IConnectionData) });
            var inMemoryConnectionData = Expression.New(typeof(Ralvevex.Netcore.Utils.ConnectionData.InMemoryConnectionData).GetConstructor(Type.EmptyTypes));
            return Expression.Call(newInterpreter, executeMethod, callbackCommand, inMemoryConnectionData);
        }

        private MemberExpression GetResponse(MethodCallExpression executeCall)
        {
            return Expression.Property(executeCall, "Payload");
        }

        private UnaryExpression ConvertFirstElement(MemberExpression response, Type returnType)
        {
            // This index is evaluated when the delegate runs. An empty response payload throws
            // IndexOutOfRangeException, and an element of the wrong type makes the Convert throw
            // InvalidCastException.
            var firstElement = Expression.ArrayIndex(response, Expression.Constant(0));
            if (returnType == typeof(void))
            {
                return Expression.Convert(Expression.Constant(null), typeof(object));
            }
            return Expression.Convert(firstElement, returnType);
        }

        private Type CreateDelegateType(ParameterExpression[] parameters, Type returnType)
        {
            // GetDelegateType returns a Func or Action type when one fits the signature, and
            // otherwise a generated delegate type.
            return Expression.GetDelegateType(parameters.Select(p => p.Type).Concat(new[] { returnType }).ToArray());
        }

        private Delegate CompileLambda(Type delegateType, BlockExpression block, ParameterExpression[] parameters)
        {
            var lambda = Expression.Lambda(delegateType, block, parameters);
            return lambda.Compile();
        }
    }
}
