/*
 * Blocks until the Task in the first payload item finishes, then returns its result, or null when
 * there is no visible result.
 */
using System;
using System.Threading.Tasks;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class GetAsyncOperationResultHandler : AbstractHandler
    {
        private const int _requiredParametersCount = 0;

        internal override Object Process(Command command)
        {
            Validate(command, _requiredParametersCount, GetType().Name);

            if (command.Payload[0] is Task task)
            {
                // Wait rethrows the error of a failed or cancelled task wrapped in
                // AggregateException, so faults surface here instead of as a null result.
                task.Wait();
                
                var taskType = task.GetType();
                if (taskType.IsGenericType)
                {
                    // The result type isn't known at compile time, so Result is read by
                    // reflection. A non-generic Task returns null.
                    var resultProperty = taskType.GetProperty("Result");
                    // An async Task method's task is a Task<VoidTaskResult>, whose result is no value.
                    if (resultProperty != null && resultProperty.PropertyType.IsVisible)
                    {
                        return resultProperty.GetValue(task);
                    }
                }
                
                return null;
            }
            throw new ArgumentException("Payload is not a Task.");
        }
    }
}
