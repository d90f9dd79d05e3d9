using System;
using System.Web;

namespace DBServerLibrary.Server
{
    /// <summary>
    /// Writes a cookie as the value of a Set-Cookie header.
    /// </summary>
    public class CookieAccessor
    {
        HttpCookie cookie;

        public CookieAccessor(HttpCookie cookie)
        {
            this.cookie = cookie;
        }

        public override string ToString()
        {
            return String.Format("{0}={1}; expires={2}; path={3}", cookie.Name, cookie.Value,
                                 cookie.Expires.ToUniversalTime().ToString("R"), cookie.Path);
        }
    }
}
