/*
 * Supplies the attribute type C# compilers use to mark extension methods.
 */
using System;

namespace System.Runtime.CompilerServices
{
    internal class ExtensionAttribute : Attribute
    {
    }
}
