/*
 * Splits a multipart request body into Part objects. The constructor copies the whole input stream
 * into memory and finds every occurrence of the boundary text. It cuts the bytes between each pair
 * of neighbouring occurrences into a Chunk and passes each chunk to ParseChunk, which reads its
 * header lines and adds one Part to the list that Parts and Count expose. All the work runs inside
 * the constructor, so Parts is complete once it returns. Any exception is written to the console
 * and ends parsing, keeping the parts gathered so far.
 */
namespace DBServerLibrary.Processors {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Extensions;

    public class MultipartProcessor {
        public static string boundaryKey = "boundary=";

        /// <summary>
        /// One slice of the body between two boundaries: its offset, its length and a copy of its
        /// bytes.
        /// </summary>
        public struct Chunk {
            public int begin;
            public int length;
            public string type;
            public byte[] chunk;
        };

        List<Part> parts = new List<Part>();

        const string eol = "\r\n";
        const string eol2 = "\r\n\r\n";
        const string end = "\r\n--";
        const string contentDisposition = "content-disposition:";
        const string contentType = "content-type:";
        const string contentTransferEncoding = "content-transfer-encoding:";

        /// <summary>
        /// The boundary is matched as given. ParseChunk expects each chunk to end in "\r\n--", so
        /// the text passed here is the boundary without its leading dashes.
        /// </summary>
        public MultipartProcessor(long contentLength, string boundary, Stream input) {
            try {
                int length = 0;
				byte[] data;
				using(var ms = new MemoryStream()){
					// The body is buffered whole, so memory use grows with the upload size.
					input.CopyTo(ms);
					data = ms.ToArray();
				}
                {
                    // find all boundaries and create chunks
                    var positions = data.IndexOfAll(boundary).ToArray();
                    // Each position is treated as where a boundary starts. n boundaries give n - 1
                    // chunks, and the final closing boundary only ends the last chunk. With no
                    // boundary found the array size is -1, the allocation throws, and Parts stays
                    // empty.
                    length = positions.Length - 1;
                    {
                        Chunk[] chunks = new Chunk[length];
                        for (int i = 0; i < length; i++) {
                            // The chunk starts right after the boundary text and stops where the
                            // next boundary begins. For boundaries at 0 and 120 with a 10-byte
                            // boundary, the chunk starts at 10 and is 110 bytes long.
                            chunks[i].begin = positions[i] + boundary.Length;
                            chunks[i].length = positions[i + 1] - (positions[i] + boundary.Length);
                            chunks[i].chunk = data.Skip(chunks[i].begin).Take(chunks[i].length).ToArray();
                        }
                        foreach (Chunk chunk in chunks) {
                            ParseChunk(chunk);
                        }
                    }
                }
            } catch (Exception e) {
                Console.WriteLine(string.Format("MultipartProcessor {0}", e.Message));
            }
        }

        /// <summary>
        /// Reads header lines until Content-Type, which starts a binary body; otherwise the
        /// non-header lines, joined by line breaks, become FieldValue.
        /// </summary>
        void ParseChunk(Chunk chunk) {
            Part part = new Part();
            bool foundFieldValue = false;

            int lineEnd = 0, index = 0, length = 0;
            // line counts blank lines in a row. A second blank line after a field value ends the
            // part.
            int line = 0;
            while ((lineEnd = chunk.chunk.Index(eol, index)) >= 0) {
                int len = lineEnd - index;
                if (len > 0) {
                    line = 0;
                    byte[] data = chunk.chunk.Skip(index).Take(len).ToArray();
                    var boundaryLine = Encoding.UTF8.GetString(data);
                    int pos = 0;
                    // The text after the header name is split on ';'. For " form-data;
                    // name=\"title\"" this gives FieldName title.
                    if ((pos = boundaryLine.IndexOf(contentDisposition, StringComparison.OrdinalIgnoreCase)) >= 0) {
                        boundaryLine = boundaryLine.Substring(pos + contentDisposition.Length);
                        part.ContentDisposition = boundaryLine;
                        var attrs = boundaryLine.Split(';');
                        var newAttrs = Array.ConvertAll<string, string>(attrs, p => p.Trim());
                        foreach (var attr in newAttrs) {
                            // "filename" is tested before "name" because "filename" also contains
                            // "name". Testing in the other order would store file names as field
                            // names.
                            if (attr.IndexOf("filename", StringComparison.OrdinalIgnoreCase) >= 0) {
                                var name = attr.Split('=');
                                var newName = Array.ConvertAll<string, string>(name, p => p.Trim());
                                part.FileName = newName[1].Trim('"');
                            } else if (attr.IndexOf("name", StringComparison.OrdinalIgnoreCase) >= 0) {
                                var name = attr.Split('=');
                                var newName = Array.ConvertAll<string, string>(name, p => p.Trim());
                                part.FieldName = newName[1].Trim('"');
                            }
                        }
                    } else if ((pos = boundaryLine.IndexOf(contentType, StringComparison.OrdinalIgnoreCase)) >= 0) {
                        part.ContentType = boundaryLine.Substring(pos + contentType.Length).Trim();
                        // The body runs from after the blank line to the "\r\n--" that ends the
                        // chunk. The line break before the boundary belongs to the delimiter, not
                        // the data.
                        index = chunk.chunk.Index(eol2, lineEnd);
                        length = chunk.chunk.Length - end.Length;
                        index += eol2.Length;
                        len = length - index;
                        part.Binary = chunk.chunk.Skip(index).Take(len).ToArray();
                        // Parsing stops at Content-Type, so a Content-Transfer-Encoding line after
                        // it is not read.
                        break;
                    } else if ((pos = boundaryLine.IndexOf(contentTransferEncoding, StringComparison.OrdinalIgnoreCase)) >= 0) {
                        part.ContentTransferEncoding = boundaryLine.Substring(pos + contentTransferEncoding.Length).Trim();
                    } else {
                        // Value lines are trimmed and joined with "\r\n". For a chunk
                        // "\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\nhello\r\n--",
                        // FieldValue becomes "hello". The final "--" has no line break after it
                        // and is never read as a line.
                        part.FieldValue = foundFieldValue ? part.FieldValue + eol + boundaryLine.Trim() : boundaryLine.Trim();
                        foundFieldValue = true;
                    }
                } else {
                    // The blank line between headers and value only raises the counter. Blank
                    // lines inside a value add a line break to it.
                    line++;
                    if (line >= 2) {
                        if (foundFieldValue) {
                            break;
                        }
                    }
                    if (foundFieldValue) {
                        part.FieldValue += eol;
                    }
                }
                // The next search starts after this line's "\r\n".
                lineEnd += eol.Length;
                index = lineEnd;
            }
            parts.Add(part);
        }

        public List<Part> Parts {
            get {
                return parts;
            }
        }

        public int Count {
            get {
                return parts.Count;
            }
        }
    }
}
