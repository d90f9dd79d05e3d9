using System;

namespace DBServerLibrary.Attributes
{
    /// <summary>
    /// Marks a site's error controller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ErrorControllerAttribute : Attribute
    {
    }
}
