/*
 * Holds an HTTP reply: a status code, a content type and a body stream, defaulting to status 200
 * and text/html. Strings are stored as UTF-8 bytes and byte arrays are copied into a new memory
 * stream, while a given stream is used as it is. In every case the body is rewound to position 0.
 * ToString reads the body back as text without moving the stream, and Dispose releases the stream,
 * including one passed in by the caller.
 */
namespace DBServerLibrary.Server {
    using System;
    using System.Text;
    using System.Net;
    using System.IO;
	
    public class Response : IDisposable {
        Stream stream;
        public Response(string value, HttpStatusCode status = HttpStatusCode.OK, string contentType = "text/html") {
            Status = status;
            ContentType = contentType;

            var buffer = Encoding.UTF8.GetBytes(value);
            stream = new MemoryStream();
			stream.SetLength(0);
            // SetLength reserves the full size. Write then fills it from position 0, and Seek
            // rewinds it for readers.
            stream.SetLength(buffer.Length);
            stream.Write(buffer, 0, buffer.Length);
            stream.Seek(0, SeekOrigin.Begin);
        }

        public Response(byte[] value, HttpStatusCode status = HttpStatusCode.OK, string contentType = "text/html") {
            Status = status;
            ContentType = contentType;

            stream = new MemoryStream();
			stream.SetLength(0);
            stream.SetLength(value.Length);
            stream.Write(value, 0, value.Length);
            stream.Seek(0, SeekOrigin.Begin);            
        }

        /// <summary>
        /// The stream must support seeking. This object takes it over and closes it on Dispose.
        /// </summary>
        public Response(Stream input, HttpStatusCode status = HttpStatusCode.OK, string contentType = "text/html") {
            Status = status;
            ContentType = contentType;
            stream = input;
            stream.Seek(0, SeekOrigin.Begin);
        }

        public HttpStatusCode Status {
            get;
            set;
        }

        public string ContentType {
            get;
            set;
        }

        public Stream Output {
            get {
                return stream;
            }
        }

        /// <summary>
        /// The text a controller gave for a redirect (HttpStatusCode.Found).
        /// </summary>
        public string GetRedirectUri() {
            return ToString();
        }

        /// <summary>
        /// The body as UTF-8 text; the stream keeps its position.
        /// </summary>
        public override string ToString() {
            var position = stream.Position;
            stream.Seek(0, SeekOrigin.Begin);
            // The reader is not disposed, since disposing it would also close the body stream.
            var text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            stream.Seek(position, SeekOrigin.Begin);
            return text;
        }

        public void Dispose() {
           Dispose(true);
           GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the body stream; Output returns null afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                stream.Dispose();
                stream = null;
            }
        }
    }
	
}
