using System;

namespace Daldevel.Hub.Interoperability.Common.Attributes
{
    /// <summary>
    /// Marks a Hub model or enum for the Angular model generator. <see cref="Includes"/> and
    /// <see cref="Excludes"/> list enum values to add to or leave out of the generated model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class AngularModelGeneratorAttribute : Attribute
    {
        public int[] Includes { get; set; }

        public int[] Excludes { get; set; }
    }
}
