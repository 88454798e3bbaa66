using System;

namespace Ralvevex.Netcore.Core.TargetWrapper
{
    /// <summary>
    /// A ref argument; its type, the value's own or the given one, is the parameter type.
    /// </summary>
    public class RefTargetWrapper : ITargetWrapper
    {
        private object target;

        public Type TargetType { get; }

        public RefTargetWrapper() : this(null, typeof(object))
        {
        }

        public RefTargetWrapper(object target) : this(target, target?.GetType() ?? typeof(object))
        {
        }

        public RefTargetWrapper(object target, Type targetType)
        {
            this.target = target;
            TargetType = targetType;
        }

        public object GetTarget()
        {
            return target;
        }

        public void SetTarget(object target)
        {
            this.target = target;
        }
    }
}
