using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ralvevex.Netcore.Core.TargetWrapper;

namespace Ralvevex.Netcore.Core.Manipulator
{
    /// <summary>
    /// Passes a wrapped value as a by-ref argument and puts the value the call wrote back into its
    /// wrapper.
    /// </summary>
    public class RefOutManipulator : IManipulator
    {
        // Keyed by the argument array that the call receives, so nested and parallel calls keep
        // their own wrappers.
        private static readonly ConditionalWeakTable<object[], Dictionary<int, ITargetWrapper>> Wrappers =
            new ConditionalWeakTable<object[], Dictionary<int, ITargetWrapper>>();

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
                Wrappers.AddOrUpdate(args, wrappers);
            }
        }

        public void PostExecutionManipulation(object[] args)
        {
            if (Wrappers.TryGetValue(args, out var wrappers))
            {
                foreach (var wrapper in wrappers)
                {
                    wrapper.Value.SetTarget(args[wrapper.Key]);
                }
                Wrappers.Remove(args);
            }
        }
    }
}
