/*
 * Base for controllers that read files and folders relative to AssemblyLocation and check query
 * strings. Both location properties start as "", and only subclasses can set them. With the empty
 * default, Path.Combine leaves paths relative to the process's working directory.
 */
namespace DBServerLibrary.Controllers {
    using System.IO;
    using System.Text;
    using System.Collections.Specialized;

    public class HtmlController {

        public HtmlController() {
            AssemblyLocation = "";
            ResourceLocation = "";
        }

        public string AssemblyLocation {
            get;
            protected set;
        }

        public string ResourceLocation {
            get;
            protected set;
        }

        protected string ReadFile(string path) {
            var content = "";
            // Backslashes are mapped to the platform separator, so Windows-style paths such as
            // "Resources\\error.html" also resolve where '/' is the separator.
            var fullpath = Path.Combine(AssemblyLocation, path.Replace('\\', Path.DirectorySeparatorChar));
            if (File.Exists(fullpath)) {
                using (var fs = new FileStream(fullpath, FileMode.Open, FileAccess.Read)) {
                    int len = (int) fs.Length;
                    byte[] data = new byte[len];
                    int pos = 0;
                    // Read may return fewer bytes than asked, so the loop keeps reading until the
                    // file length is filled. If a read returns 0 first, the loop stops and the
                    // rest of the buffer stays zero bytes. A missing file gives "".
                    while (len > 0) {
                        int result = fs.Read(data, pos, len);
                        if (result == 0) {
                            break;
                        }
                        len -= result;
                        pos += result;
                    }
                    content = Encoding.UTF8.GetString(data);
                }
            }
            return content;
        }

        /// <summary>
        /// Creates the folder on first use, so callers always get a path to an existing directory.
        /// </summary>
        protected string GetPath(string subpath) {
            var fullpath = Path.Combine(AssemblyLocation, subpath);
            if (!Directory.Exists(fullpath)) {
                Directory.CreateDirectory(fullpath);
            }
            return fullpath;
        }

        protected bool ValidateQueryValue(string key, NameValueCollection queryValues) {
            return queryValues.Get(key) != null;
        }

        /// <summary>
        /// True only if every named key is present, even with an empty value. It stops at the first
        /// missing key, and an empty name list gives true.
        /// </summary>
        protected bool ValidateQueryValues(NameValueCollection queryValues, params string[] names) {
            foreach (var name in names) {
                if (!ValidateQueryValue(name, queryValues)) {
                    return false;
                }
            }
            return true;
        }  
    }
}
