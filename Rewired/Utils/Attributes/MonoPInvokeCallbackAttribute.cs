using System;

namespace Rewired.Utils.Attributes
{
    /// <summary>Marks a static method that native code calls back (needed by ahead-of-time compilers); no effect here.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type delegateType)
        {
        }
    }
}
