using System;

namespace Ralvevex.Netcore.Core.TargetWrapper
{
    /// <summary>
    /// A value passed by reference: the call reads it and may write a new one back.
    /// </summary>
    public interface ITargetWrapper
    {
        Type TargetType { get; }

        object GetTarget();

        void SetTarget(object target);
    }
}
