namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared locally because the runtime recognises it by name. Use one attribute per target
    /// assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
