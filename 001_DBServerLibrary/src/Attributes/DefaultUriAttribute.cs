/*
 * Marks an assembly or class with a default URI that ParsedUri uses as its Redirect; without an
 * argument the URI is empty.
 */
using System;

namespace DBServerLibrary.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class DefaultUriAttribute : Attribute
    {
        public DefaultUriAttribute()
        {
            Uri = "";
        }

        public DefaultUriAttribute(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }
    }
}
