/*
 * Marks a class with the name of the property that holds its identifier. Only one is allowed per
 * class, it is inherited by subclasses, and the name is fixed when it is applied.
 */
using System;

namespace Calvivan.Wpf.Core.DataModels.Attributes
{
    /// <summary>
    ///   Specifies that an entity does not store its Id as an 'Id'.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class IdPropertyAttribute : Attribute
    {
        public string Name { get; private set; }

        public IdPropertyAttribute(string name)
        {
            Name = name;
        }
    }

}
