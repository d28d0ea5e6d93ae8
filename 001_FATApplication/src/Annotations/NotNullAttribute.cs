/*
 * Marks a parameter or value that must not be null; documentation only, nothing checks it.
 */
using System;

namespace FAT.Application.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
