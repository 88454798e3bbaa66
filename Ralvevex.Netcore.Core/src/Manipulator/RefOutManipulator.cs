using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ralvevex.Netcore.Core.TargetWrapper;

namespace Ralvevex.Netcore.Core.Manipulator
{
    /// <summary>
    /// Passes a wrapped value as a by-ref argument and puts the value the call wrote back into its
    /// wrapper.
    /// </summary>
    public class RefOutManipulator : IManipulator
    {
        // The calls under way on this thread, innermost last, each with the argument array it
        // received, so parallel calls keep their own wrappers and a nested call finds its own.
        [ThreadStatic]
        private static List<KeyValuePair<object[], Dictionary<int, ITargetWrapper>>> wrappersOfCalls;

        private static List<KeyValuePair<object[], Dictionary<int, ITargetWrapper>>> Calls =>
            wrappersOfCalls ??= new List<KeyValuePair<object[], Dictionary<int, ITargetWrapper>>>();

        public void PreExecutionManipulation(object[] args, Type[] argsTypes, ParameterModifier modifier)
        {
            var wrappers = new Dictionary<int, ITargetWrapper>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] is ITargetWrapper wrapper)
                {
                    wrappers[i] = wrapper;
                    args[i] = wrapper.GetTarget();
                    argsTypes[i] = wrapper.TargetType.MakeByRefType();
                }
            }
            if (wrappers.Count > 0)
            {
                Calls.Add(new KeyValuePair<object[], Dictionary<int, ITargetWrapper>>(args, wrappers));
            }
        }

        /// <summary>
        /// The arguments given are the array the call received or a longer copy of it with the
        /// defaults filled in, in which the received arguments keep their positions. Among the
        /// copies, a call whose other arguments are found in place comes before one that had
        /// only ref and out arguments.
        /// </summary>
        public void PostExecutionManipulation(object[] args)
        {
            var calls = Calls;
            var index = calls.FindLastIndex(call => call.Key == args);
            if (index < 0)
            {
                index = calls.FindLastIndex(call => call.Key.Length > call.Value.Count && IsCopiedInto(call, args));
            }
            if (index < 0)
            {
                index = calls.FindLastIndex(call => IsCopiedInto(call, args));
            }
            if (index < 0)
            {
                return;
            }
            foreach (var wrapper in calls[index].Value)
            {
                wrapper.Value.SetTarget(args[wrapper.Key]);
            }
            // Calls made inside this one that are still listed never came back: they failed.
            calls.RemoveRange(index, calls.Count - index);
        }

        private static bool IsCopiedInto(KeyValuePair<object[], Dictionary<int, ITargetWrapper>> call, object[] args)
        {
            // A by-ref parameter has the wrapper's type, so what the call wrote there is of it.
            return args.Length > call.Key.Length && Enumerable.Range(0, call.Key.Length).All(i =>
                call.Value.TryGetValue(i, out var wrapper)
                    ? args[i] == null || wrapper.TargetType.IsInstanceOfType(args[i])
                    : ReferenceEquals(call.Key[i], args[i]));
        }
    }
}
