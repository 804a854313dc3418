using System;

namespace Rewired
{
    /// <summary>Marks members for the build's renaming pass; it has no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CustomObfuscationAttribute : Attribute
    {
        public bool rename;
    }

    /// <summary>Marks classes for the build's renaming pass; it has no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CustomClassObfuscationAttribute : Attribute
    {
        public bool renamePrivateMembers;
        public bool renamePubIntMembers;
    }
}
