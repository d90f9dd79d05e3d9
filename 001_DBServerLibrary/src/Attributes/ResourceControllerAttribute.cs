using System;

namespace DBServerLibrary.Attributes
{
    /// <summary>
    /// Gives the URL segment under which a site's resource controller serves its files.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ResourceControllerAttribute : Attribute
    {
        public ResourceControllerAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
