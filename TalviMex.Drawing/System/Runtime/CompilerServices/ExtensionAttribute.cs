/*
 * Lets extension methods such as BitmapExtensions.Clone build on frameworks that lack this
 * attribute.
 */
namespace System.Runtime.CompilerServices
{
    internal class ExtensionAttribute : Attribute
    {
    }
}
