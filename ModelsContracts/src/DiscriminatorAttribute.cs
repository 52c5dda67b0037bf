/*
 * Names the type tag a contract class is stored under; not inherited by subclasses.
 */
using System;

namespace Models.Contracts
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DiscriminatorAttribute : Attribute
    {
        public string Value { get; }

        public DiscriminatorAttribute(string value)
        {
            Value = value;
        }
    }
}
