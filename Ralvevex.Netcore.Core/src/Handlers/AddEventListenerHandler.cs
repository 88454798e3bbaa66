/*
 * Attaches a caller-supplied delegate to a public event on an object. The payload holds the target
 * instance, the event name and the delegate, in that order. When the delegate's type is not the
 * event's handler type, ConvertDelegate wraps it in a compiled lambda of the right type before
 * AddEventHandler is called.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;
using Ralvevex.Netcore.Utils.Exceptions;

namespace Ralvevex.Netcore.Core.Handlers;

public class AddEventListenerHandler : AbstractHandler
{
    private const int _requiredParametersCount = 3;

    internal override object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);

        var instance = command.Payload[0];
        var eventName = (string)command.Payload[1];
        var userDelegate = (Delegate)command.Payload[2];

        // GetEvent without binding flags sees only public events, so any other name ends in the
        // ArgumentException below.
        var eventInfo = instance.GetType().GetEvent(eventName);
        if (eventInfo == null)
        {
            throw new ArgumentException($"Event '{eventName}' not found on type '{instance.GetType().FullName}'.");
        }
        var actualHandlerType = eventInfo.EventHandlerType;
        Delegate delegateToAdd;
        // IsInstanceOfType is false for a delegate of another type even when its parameters match,
        // for example an Action<object, EventArgs> given for an EventHandler event, so such
        // delegates are wrapped.
        if (!actualHandlerType.IsInstanceOfType(userDelegate))
        {
            delegateToAdd = ConvertDelegate(userDelegate, actualHandlerType);
        }
        else
        {
            delegateToAdd = userDelegate;
        }
        eventInfo.AddEventHandler(instance, delegateToAdd);
        return 0;
    }

    private static Delegate ConvertDelegate(Delegate sourceDelegate, Type targetDelegateType)
    {
        var invokeMethod = targetDelegateType.GetMethod("Invoke") ?? throw new MethodNotFoundException($"Method not found for delegate type: {targetDelegateType.FullName}");
        var parameters = invokeMethod.GetParameters();
        var paramExpressions = parameters.Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
        
        // The wrapper passes the target Invoke's parameters to the source delegate in order, so
        // the source must accept those argument types.
        var invocation = Expression.Invoke(Expression.Constant(sourceDelegate), paramExpressions.Cast<Expression>());
        
        var lambda = Expression.Lambda(targetDelegateType, invocation, paramExpressions);
        return lambda.Compile();
    }
}
