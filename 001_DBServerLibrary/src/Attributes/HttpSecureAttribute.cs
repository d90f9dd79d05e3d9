/*
 * Attribute for classes and methods that carries one Secure flag; the parameterless constructor
 * leaves the flag false.
 */
namespace DBServerLibrary.Attributes {
    using System;
    
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HttpSecureAttribute : Attribute {
        public HttpSecureAttribute(bool secure) {
            Secure = secure;
        }

        public HttpSecureAttribute() {
            Secure = false;
        }

        public bool Secure {
            get;
            set;
        }
    }
}
