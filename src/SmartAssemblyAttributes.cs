using System;

namespace SmartAssembly.Attributes.Integration
{
    /// <summary>
    /// Marks a member whose name is kept as written when the assembly is obfuscated
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class DoNotObfuscateAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a type whose name and members are kept as written when the assembly is obfuscated
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class DoNotObfuscateTypeAttribute : Attribute
    {
    }
}
