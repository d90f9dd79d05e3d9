/*
 * Carries one request's query parameters, body stream, content type and length; disposing the
 * request disposes the body stream.
 */
using System;
using System.IO;
using System.Web;
using System.Collections.Specialized;

namespace DBServerLibrary.Server
{
    public class Request : IDisposable
    {
        public Request()
        {
            // Without a given content type the value is the wildcard "*"; constructors without a
            // stream leave ContentLength at 0 and InputStream null.
            ContentType = "*";
            QueryParameters = new NameValueCollection();
            InputStream = null;
        }

        public Request(NameValueCollection query)
        {
            ContentType = "*";
            // The query is copied, so later changes to the caller's collection do not reach this
            // request.
            QueryParameters = new NameValueCollection(query);
            InputStream = null;
        }

        public Request(Stream input, long length, string contentType = "*")
        {
            ContentType = contentType;
            ContentLength = length;
            QueryParameters = new NameValueCollection();
            InputStream = input;
        }

        public Request(NameValueCollection query, Stream input, long length, string contentType="*")
        {
            ContentType = contentType;
            ContentLength = length;
            QueryParameters = new NameValueCollection(query);
            InputStream = input;
        }

        public string ContentType { get; private set; }
        public long ContentLength { get; private set; }
        public NameValueCollection QueryParameters { get; private set; }
        public Stream InputStream { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: the stream is released only on an explicit Dispose, not on the
        /// finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the reference after disposal makes a second Dispose call do nothing.
                if (InputStream != null)
                {
                    InputStream.Dispose();
                    InputStream = null;
                }
            }
        }
    }
}
