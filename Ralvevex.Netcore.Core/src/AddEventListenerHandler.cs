/*
 * Subscribes a delegate to a named public event on an object and returns 0, with the object, event
 * name and delegate taken from the command payload. Process checks the payload length and looks
 * the event up by reflection on the object's runtime type. If the given delegate is not already of
 * the event's handler type, ConvertDelegate first wraps it in a compiled lambda of that type.
 * AddEventHandler then attaches the result.
 */
using System;
using System.Linq;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    public class AddEventListenerHandler : AbstractHandler
    {
        /// <summary>
        /// Payload layout: [0] target object, [1] event name, [2] delegate; any further elements
        /// are ignored.
        /// </summary>
        private int requiredParametersCount = 3;

        internal override object Process(Command command)
        {
            try
            {
                ValidateCommand(command);
                // Get the object
                object obj = command.Payload[0];
                // Get the event name
                string eventName = (string)command.Payload[1];
                // Get the delegate to add
                Delegate dynLambdaDelegate = (Delegate)command.Payload[2];
                // Get the EventInfo and event handler type
                Type objType = obj.GetType();
                System.Reflection.EventInfo eventInfo = objType.GetEvent(eventName);
                // A name with no matching public event stops here, before any delegate conversion
                // is attempted.
                if (eventInfo == null)
                {
                    throw new ArgumentException($"Event '{eventName}' not found on type '{objType.FullName}'.");
                }
                Type handlerType = eventInfo.EventHandlerType;
                // If the delegate is not of the correct type, convert it
                Delegate delegateToAdd;
                // Delegate types are not interchangeable by shape. For example, an Action<object,
                // EventArgs> is not assignable to EventHandler even though the signatures agree,
                // so it goes through ConvertDelegate.
                if (!handlerType.IsAssignableFrom(dynLambdaDelegate.GetType()))
                {
                    delegateToAdd = ConvertDelegate(dynLambdaDelegate, handlerType);
                }
                else
                {
                    delegateToAdd = dynLambdaDelegate;
                }
                // Add the event handler
                eventInfo.AddEventHandler(obj, delegateToAdd);
                return 0;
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

        /// <summary>
        /// Builds a lambda of the target type whose parameters copy the target's Invoke signature
        /// and whose body invokes the source delegate, which is held as a constant. Arguments are
        /// passed by position, so the source must take the same number of compatible arguments, or
        /// Expression.Invoke throws ArgumentException.
        /// </summary>
        private Delegate ConvertDelegate(Delegate sourceDelegate, Type targetDelegateType)
        {
            var parameters = targetDelegateType.GetMethod("Invoke").GetParameters()
                .Select(p => System.Linq.Expressions.Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var invoke = System.Linq.Expressions.Expression.Invoke(
                System.Linq.Expressions.Expression.Constant(sourceDelegate),
                parameters.Cast<System.Linq.Expressions.Expression>());
            var lambda = System.Linq.Expressions.Expression.Lambda(targetDelegateType, invoke, parameters);
            return lambda.Compile();
        }
    }
}
