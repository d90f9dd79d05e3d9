using System.Web;

namespace DBServerLibrary.Content
{
    /// <summary>
    /// The MIME type of a file, found from its extension.
    /// </summary>
    public class ContentType
    {
        public ContentType(string path)
        {
            Name = MimeMapping.GetMimeMapping(path);
        }

        public string Name { get; private set; }
    }
}
