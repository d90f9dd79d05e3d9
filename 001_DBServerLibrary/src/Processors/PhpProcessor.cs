/*
 * Runs a PHP script through an external interpreter and captures its output. The interpreter comes
 * from the "php" entry of the "ProcessorsSection" configuration. All the work happens in the
 * constructor: the interpreter is started with the script as its last argument, in the script's
 * folder, and the constructor blocks until the process exits. Standard output collects in
 * `Output`, and standard error or a generated error page in `Error`. `HasError` reports whether
 * anything was written to `Error`. Both streams are left positioned at their end, so a reader must
 * rewind them first. Disposing releases the streams and makes both properties return null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Configuration;
using DBServerLibrary.Configurations;
using DBServerLibrary.Controllers;
using DBServerLibrary.Extensions;
using DBServerLibrary.Server;

namespace DBServerLibrary.Processors
{
    public class PhpProcessor : IDisposable
    {
        private MemoryStream output = new System.IO.MemoryStream();
        private MemoryStream error = new System.IO.MemoryStream();
        public PhpProcessor(string file) {
            var session = Session.CurrentSession;
            // Needs the "site" property that DBWebService.Get set on the current session; a site
            // that is not registered gives the library's error controller.
            var site = (from p in Site.Sites where p.Key.Equals((string)session.Properties["site"], StringComparison.InvariantCultureIgnoreCase) select p.Value).FirstOrDefault();
            IErrorController errorController = site != null ? site.ErrorController : new ErrorController();
            // A missing section or a missing "php" entry throws, is logged to the console and is
            // rethrown, so construction fails rather than producing an error stream.
            ProcessorElement phpElement = null;
            try
            {
                ProcessorsSection processorsSection = ConfigurationManager.GetSection("ProcessorsSection") as ProcessorsSection;
                if (processorsSection != null)
                {
                    phpElement = processorsSection.ProcessorCollection["php"];
                }
                if (phpElement == null)
                {
                    throw new System.Exception("A configuration element for php does not exist.");
                }
            }
            catch (ConfigurationErrorsException E)
            {
                Console.WriteLine("PhpProcessor {0}, {1}", E.Filename, E.Message);
                throw;
            }
            catch (Exception E)
            {
                Console.WriteLine("PhpProcessor {0}", E.Message);
                throw;
            }
            // When the entry is not named "php", or its executable path fails the
            // `FileInfoExtension.Exists` check, no process starts and `Error` receives a "PHP is
            // not supported" page.
            if (phpElement.Name == "php" && FileInfoExtension.Exists(new FileInfo(phpElement.Path)))
            {
                HasError = false;
                // The script runs from its own folder, so relative paths inside it resolve against
                // that folder.
                string workingDirectory = Directory.GetParent(file).FullName;
                try
                {
                    Process process = new Process();
                    process.StartInfo.FileName = phpElement.Path;
                    // Configured arguments come first, then the script path, quoted so that spaces
                    // and quotes survive command-line parsing.
                    process.StartInfo.Arguments = phpElement.Arguments + " " + QuoteArgument(file);
                    process.StartInfo.WorkingDirectory = workingDirectory;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.EnableRaisingEvents = true;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(ErrorReceived);
                    process.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(DataReceived);
                    process.Start();
                    // Both redirected streams are read asynchronously through the handlers below.
                    // Reading them this way keeps a full pipe from blocking the process while this
                    // thread waits.
                    process.BeginErrorReadLine();
                    process.BeginOutputReadLine();
                    // Waits with no timeout. A script that never ends blocks the request.
                    process.WaitForExit();
                    process.Dispose();
                }
                catch (System.Exception E)
                {
                    // If starting or running the process fails, the error page replaces the
                    // content of `Error`.
                    errorController.Initialize(404, String.Format("PhpProcessor {0}", E.Message));
                    string str = errorController.Error.ToString();
                    byte[] bytes = Encoding.UTF8.GetBytes(str);
                    error.SetLength(bytes.Length);
                    error.Write(bytes, 0, bytes.Length);
                    HasError = true;
                }
            }
            else
            {
                errorController.Initialize(404, "PHP is not supported");
                string str = errorController.Error.ToString();
                byte[] bytes = Encoding.UTF8.GetBytes(str);
                error.SetLength(bytes.Length);
                error.Write(bytes, 0, bytes.Length);
                HasError = true;
            }
        }

        /// <summary>
        /// Quotes one argument by the usual Windows command-line rules. Backslashes stay literal
        /// unless they come before a quote or the closing quote. In that case they are doubled, and
        /// an embedded quote also gets one backslash of its own. For example, `C:\a b\` becomes
        /// `"C:\a b\\"`, and `x"y` becomes `"x\"y"`.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes counted so far are written here. Before a quote there are 2n+1 of
                // them, so both the backslashes and the quote come through literally. Otherwise
                // there are n.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so that the closing quote is not taken as escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private void DataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                // Each line arrives without its line break, which is added back.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(e.Data + "\n");
                output.SetLength(output.Length + bytes.Length);
                output.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Standard error lines are appended without line breaks. Any stderr output sets
        /// `HasError`, even if the script otherwise succeeded.
        /// </summary>
        private void ErrorReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(e.Data);
                error.SetLength(error.Length + bytes.Length);
                error.Write(bytes, 0, bytes.Length);
                HasError = true;
            }
        }

        public Stream Output
        {
            get { return output; }
        }

        public Stream Error
        {
            get { return error; }
        }

        public bool HasError
        {
            get;
            private set;
        }

        public void Dispose()        
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The streams are set to null after disposal, so `Output` and `Error` return null once the
        /// object is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                output.Dispose();
                output = null;
                error.Dispose();
                error = null;
            }
        }
    }
}
