using System;

namespace Ralvevex.Netcore.Core.TargetWrapper
{
    /// <summary>
    /// An out argument; given only its type, it holds that type's default value until the call
    /// writes one.
    /// </summary>
    public class OutTargetWrapper : RefTargetWrapper
    {
        public OutTargetWrapper()
        {
        }

        public OutTargetWrapper(Type targetType) : base(targetType.IsValueType ? Activator.CreateInstance(targetType) : null, targetType)
        {
        }

        public OutTargetWrapper(object target) : base(target)
        {
        }

        public OutTargetWrapper(object target, Type targetType) : base(target, targetType)
        {
        }
    }
}
