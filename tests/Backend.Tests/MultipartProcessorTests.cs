/*
 * Feeds MultipartProcessor hand-built multipart bodies from a memory stream, with no host
 * involved, and checks the parts it splits out.
 */
using System.IO;
using System.Text;
using DBServerLibrary.Processors;
using Xunit;

namespace Backend.Tests
{
    public class MultipartProcessorTests
    {
        const string Boundary = "----Boundary7MA4YWxk";

        [Fact]
        public void SplitsAFieldOfSeveralLinesAndAFile()
        {
            // The bytes include NUL, 255, CRLF and "--A", so the file must only end at the full
            // CRLF plus boundary line.
            var file = new byte[] { 0, 1, 2, 255, 13, 10, 45, 45, 65 };
            var body = new MemoryStream();
            // The title value contains a blank line, which must stay inside the field rather than
            // end it.
            var head = Encoding.UTF8.GetBytes("--" + Boundary + "\r\n" +
                "Content-Disposition: form-data; name=\"title\"\r\n\r\nHello\r\n\r\nworld\r\n" +
                "--" + Boundary + "\r\n" +
                "Content-Disposition: form-data; name=\"file\"; filename=\"data.bin\"\r\n" +
                "Content-Type: application/octet-stream\r\n\r\n");
            var tail = Encoding.UTF8.GetBytes("\r\n--" + Boundary + "--\r\n");
            body.Write(head, 0, head.Length);
            body.Write(file, 0, file.Length);
            body.Write(tail, 0, tail.Length);
            // Writing left the stream at its end, so it is rewound before parsing.
            body.Position = 0;

            var processor = new MultipartProcessor(body.Length, Boundary, body);

            Assert.Equal(2, processor.Count);
            Assert.Equal("title", processor.Parts[0].FieldName);
            Assert.Equal("Hello\r\n\r\nworld", processor.Parts[0].FieldValue);
            Assert.Equal("data.bin", processor.Parts[1].FileName);
            Assert.Equal("application/octet-stream", processor.Parts[1].ContentType);
            Assert.Equal(file, processor.Parts[1].Binary);
        }

        [Fact]
        public void BodyWithoutTheBoundaryGivesNoParts()
        {
            // A body with no boundary at all must give zero parts rather than throw.
            var body = new MemoryStream(Encoding.UTF8.GetBytes("just some text\r\n"));

            var processor = new MultipartProcessor(body.Length, Boundary, body);

            Assert.Equal(0, processor.Count);
        }
    }
}
