/*
 * Expands exec directives in a page by running Perl scripts and inserting their standard output
 * into the page. The constructor does all the work. It picks an error controller from the current
 * session's site and reads the "perl" processor element from configuration. When the Perl program
 * is found, it loads the page as UTF-8. It then loops: GetNextExec finds a #exec cgi="..."
 * directive, GetShellTag finds the enclosing <!-- ... --> comment, the script runs, and its output
 * replaces that comment. The finished page ends up in Output, while stderr lines and error pages
 * go to Error with HasError set. Dispose releases both streams.
 */
namespace DBServerLibrary.Processors {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Configuration;
    using Configurations;
    using Extensions;
    using Controllers;
    using Server;

    public class PerlProcessor : IDisposable {

        /// <summary>
        /// output gathers one script's stdout at a time and at the end holds the finished page.
        /// </summary>
        MemoryStream output = new MemoryStream();
        MemoryStream error = new MemoryStream();
        string html = "";

        public PerlProcessor(string file)  {
            IErrorController errorController;
            
            {
                var session = Session.CurrentSession;
                // Requires a current session with a "site" property; a site that is not registered
                // gives the library's error controller.
                var site = Site.Sites.FirstOrDefault(p => p.Key.Equals((string)session.Properties["site"], StringComparison.InvariantCultureIgnoreCase)).Value;
                errorController = site != null ? site.ErrorController : new ErrorController();
            }

            ProcessorElement element = null;
            try {
                ProcessorsSection section = ConfigurationManager.GetSection("ProcessorsSection") as ProcessorsSection;
                if (section != null) {
                    element = section.ProcessorCollection["perl"];
                }
                if (element == null) {
                    throw new Exception("A configuration element for perl does not exist.");
                }
            } catch (ConfigurationErrorsException e) {
                Console.WriteLine("PerlProcessor {0}, {1}", e.Filename, e.Message);
                throw;
            } catch (Exception exe) {
                Console.WriteLine("PerlProcessor {0}", exe.Message);
                throw;
            }

            // Exists() also searches PATH, so a bare program name in the configuration is
            // accepted.
            if (element.Name == "perl"  && new FileInfo(element.Path).Exists()) {
                HasError = false;
                // Scripts run in the page's own folder, so relative script paths in directives
                // resolve from there.
                var folder = Directory.GetParent(file).FullName;

                try {
                    using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read)) {
                        int length = (int) fs.Length;
                        byte[] buffer = new byte[length];
                        fs.Read(buffer, 0, length);
                        html = Encoding.UTF8.GetString(buffer);
                    }

                    int pos = 0;
                    string input = "", tag = "";

                    while (pos >= 0) {
                       // Positions are rescanned from 0 after each replacement because replacing
                       // the tag shifts later text. A directive outside a comment tag stays as it
                       // is, and the search goes on after it.
                       if ((pos = GetNextExec(html, pos, out input)) > 0) {
                           var position = pos;
                           if ((position = GetShellTag(input, position, out  tag)) > 0) {
                               var command = new Process();
                               command.StartInfo.FileName = element.Path;
                               // The script path is passed as one quoted argument after the
                               // configured arguments.
                               command.StartInfo.Arguments = element.Arguments + " " + QuoteScriptArgument(input);
                               command.StartInfo.WorkingDirectory = folder;
                               command.StartInfo.RedirectStandardOutput = true;
                               command.StartInfo.RedirectStandardError = true;
                               command.EnableRaisingEvents = true;
                               command.StartInfo.CreateNoWindow = true;
                               command.StartInfo.UseShellExecute = false;
                               command.ErrorDataReceived += ErrorReceived;
                               command.OutputDataReceived += DataReceived;
                               command.Start();
                               command.BeginErrorReadLine();
                               command.BeginOutputReadLine();
                               // The parameterless WaitForExit also waits for the redirected
                               // output events to finish, so output holds the full script text
                               // before the replace.
                               command.WaitForExit();
                               command.Dispose();
                               // All copies of the same tag text are replaced at once.
                               html = html.Replace(tag, Encoding.UTF8.GetString(output.ToArray()));
                               // Cleared so the next script's output does not follow this one's.
                               // SetLength(0) also moves the position back to 0.
                               output.SetLength(0);
                               pos = 0;
                           }
                       }  
                    }

                    // The stream is emptied and refilled with the expanded page, and its position
                    // is left at the end of the bytes.
                    var htmlBytes = Encoding.UTF8.GetBytes(html);
                    output.SetLength(0);
                    output.SetLength(htmlBytes.Length);
                    output.Write(htmlBytes, 0, htmlBytes.Length);
                } catch (Exception e) {
					errorController.Initialize(404, string.Format("PerlProcessor {0}", e.Message));
                    // Only the body text of the 404 page is kept; its status code is not.
                    var newhtml = Encoding.UTF8.GetBytes(errorController.Error.ToString());
                    // The page replaces any stderr text already written.
                    error.SetLength(0);
                    error.Write(newhtml, 0, newhtml.Length);
                    HasError = true;
                }
            } else {
				errorController.Initialize(404, "Perl is not supported");
                var newhtml = Encoding.UTF8.GetBytes(errorController.Error.ToString());
                // error is still empty here, so writing from position 0 fills exactly the page
                // bytes.
                error.SetLength(newhtml.Length);
                error.Write(newhtml, 0, newhtml.Length);
                HasError = true;
            }
        }

        /// <summary>
        /// A leading "-" gets a "." folder prefix so Perl does not read the name as an option, for
        /// example "-x.pl" becomes "./-x.pl" or ".\\-x.pl". Double quotes are removed, and trailing
        /// backslashes are doubled so they do not escape the closing quote: `dir\\` becomes
        /// `"dir\\\\"`.
        /// </summary>
        private static string QuoteScriptArgument(string script) {
            if (script.StartsWith("-", StringComparison.Ordinal)) {
                script = Path.Combine(".", script);
            }
            script = script.Replace("\"", "");
            var trailing = script.Length - script.TrimEnd('\\').Length;
            return "\"" + script + new string('\\', trailing) + "\"";
        }

        /// <summary>
        /// Searches the html field from pos for "#exec", then "cgi", then the next quoted text, and
        /// returns the index of the closing quote, or -1. For #exec cgi="a.pl", exec is a.pl.
        /// </summary>
        private int GetNextExec(string input, int pos, out string exec) {
            int result = -1;
            exec = "";
            int cmd = html.IndexOf("#exec", pos);
            if (cmd < 0) {
                return result;
            }
            int cgi = html.IndexOf("cgi", cmd);
            if (cgi < 0) {
                return result;
            }
            int start = html.IndexOf('"', cgi);
            int end = html.IndexOf('"', start + 1);
            if (start < 0 || end < 0 || (end - start) <= 0) {
                return result;
            }
            start++;
            exec = html.Substring(start, end - start);
            result = end;

            return result;
        }

        /// <summary>
        /// Finds the nearest "&lt;!--" at or before pos and the first "--&gt;" from pos, and takes
        /// the text between them as the tag to replace. It returns -1 when there is no enclosing
        /// comment.
        /// </summary>
        private int GetShellTag(string input, int pos, out string tag) {
            var result = -1;
            tag = "";
            var start = html.LastIndexOf("<!--", pos);
            var end = html.IndexOf("-->", pos);
            if (end > -1) {
                end += "-->".Length;
            }
            if (start < 0 || end <= start) {
                return -1;
            }
            tag = html.Substring(start, end - start);
            // The result is one past the end of the tag. The caller only tests it for being
            // positive.
            result = end + 1;
            return result;
        }
        
        /// <summary>
        /// Runs on a thread-pool thread; each line arrives without its newline and is appended as
        /// UTF-8 with a newline.
        /// </summary>
        void DataReceived(object sender, DataReceivedEventArgs e) {
            // A null Data marks the end of the stream and is skipped.
            if (e.Data != null) {
                var bytes = Encoding.UTF8.GetBytes(e.Data + "\n");
                output.SetLength(output.Length + bytes.Length);
                output.Write(bytes, 0, bytes.Length);
            }
        }

        void ErrorReceived(object sender, DataReceivedEventArgs e) {
            if (e.Data != null) {
                var bytes = Encoding.UTF8.GetBytes(e.Data);
                // Error lines are appended without line breaks.
                error.SetLength(error.Length + bytes.Length);
                error.Write(bytes, 0, bytes.Length);
                // Any stderr line marks an error, even when the page still expands.
                HasError = true;
            }
        }

        public Stream Output {
            get {
                return output;
            }
        }

        public Stream Error {
            get {
                return error;
            }
        }

        public bool HasError {
            get;
            private set;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// After disposal Output and Error return null.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                output.Dispose();
                output = null;
                error.Dispose();
                error = null;
            }
        }
    }
}
