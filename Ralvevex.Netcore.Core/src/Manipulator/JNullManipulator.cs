using System;
using System.Reflection;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Manipulator
{
    /// <summary>
    /// Passes a typed null as null, matched against parameters of its type.
    /// </summary>
    public class JNullManipulator : IManipulator
    {
        public void PreExecutionManipulation(object[] args, Type[] argsTypes, ParameterModifier modifier)
        {
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] is JNull jNull)
                {
                    args[i] = null;
                    argsTypes[i] = jNull.Type;
                }
            }
        }

        public void PostExecutionManipulation(object[] args)
        {
        }
    }
}
