using System.Reflection;

namespace Ralvevex.Netcore.Core.Manipulator
{
    /// <summary>
    /// Rewrites a call's arguments and their types before the method lookup, and reads them back
    /// after the call.
    /// </summary>
    public interface IManipulator
    {
        void PreExecutionManipulation(object[] args, System.Type[] argsTypes, ParameterModifier modifier);

        void PostExecutionManipulation(object[] args);
    }
}
