using System;

namespace DBServerLibrary.Attributes
{
    /// <summary>
    /// Names the URL segment that resolves to a controller class or an action method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class PathResolutionAttribute : Attribute
    {
        public string Path { get; set; }

        public bool CaseSensitive { get; set; }

        public bool TestPath(string segment)
        {
            var comparison = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return string.Equals(Path, segment, comparison);
        }
    }
}
