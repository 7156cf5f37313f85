namespace Essential.Core
{
    using System;

    /// <summary>
    /// Indicating that the member it is attached to is design-time only and is not used 
    /// in enviroments that requiring lightweight objects
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field)]
    public sealed class DesignOnlyMemberAttribute : Attribute
    {
    }
}
