/*
 * Starts a second host from a temporary copy of the built host, editing its config and test page
 * before launch, and runs the tests that need those edits. Copy runs inside the base constructor
 * call, so the files are in place before mono starts. Dispose stops the process through the base
 * class and only then deletes the copy. Both tests share one CopiedHost through the class fixture,
 * so they talk to the same process on port 8081.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// A copy of the built host whose config sets a two second sessionTimeout, port 8081 and php and
    /// perl by their bare names, and whose test site's perl page has a directive outside a comment.
    /// </summary>
    public class CopiedHost : HostFixture
    {
        public CopiedHost() : base(Copy(), 8081)
        {
        }

        /// <summary>
        /// Static because it must run as the argument to the base constructor, before any instance
        /// state exists.
        /// </summary>
        static string Copy()
        {
            var target = Path.Combine(Path.GetTempPath(), "DBWebHost-" + Guid.NewGuid());
            foreach (var file in System.IO.Directory.GetFiles(BuiltHost, "*", SearchOption.AllDirectories))
            {
                // The part of the path below BuiltHost is kept, so the same folder tree is rebuilt
                // under the temporary target.
                var copy = Path.Combine(target, file.Substring(BuiltHost.Length));
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var configFile = Path.Combine(target, "DBWebHost.exe.config");
            var config = XDocument.Load(configFile);
            var group = config.Root.Element("configSections").Element("sectionGroup");
            // Cloning the existing section element keeps its other attributes; only the name
            // changes, declaring the DBServerLibrary.DBServerSettings element added below.
            var section = new XElement(group.Element("section"));
            section.SetAttributeValue("name", "DBServerLibrary.DBServerSettings");
            group.Add(section);
            var settings = config.Root.Element("applicationSettings");
            // The first setting of the host's own settings is given 8081, which matches the port
            // passed to the base constructor.
            settings.Element("DBWebHost.DBWebHostSettings").Element("setting").SetElementValue("value", "8081");
            settings.Add(new XElement("DBServerLibrary.DBServerSettings",
                new XElement("setting", new XAttribute("name", "sessionTimeout"), new XAttribute("serializeAs", "String"),
                    new XElement("value", "2"))));
            // Every processor gets its name as its path, so php and perl are started by bare name
            // and must be found on the PATH.
            foreach (var processor in config.Root.Element("ProcessorsSection").Element("ProcessorCollection").Elements())
            {
                processor.SetAttributeValue("path", processor.Attribute("name").Value);
            }
            config.Save(configFile);
            var page = Path.Combine(target, "sites/DBTestsite/Resources/test.shtml");
            // Replace acts on every "<!--#exec", so a paragraph of plain "#exec" text lands before
            // each directive; the perl test expects that text to survive untouched.
            File.WriteAllText(page, File.ReadAllText(page).Replace("<!--#exec", "<p>#exec cgi=\"test.pl\" as text</p>\n<!--#exec"));
            return target;
        }

        public override void Dispose()
        {
            base.Dispose();
            // This runs after base.Dispose has stopped the host process.
            System.IO.Directory.Delete(Directory, true);
        }
    }

    public class CopiedHostTests : IClassFixture<CopiedHost>
    {
        readonly CopiedHost host;

        public CopiedHostTests(CopiedHost host)
        {
            this.host = host;
        }

        [Fact]
        public void AUsedSessionOutlivesTheTimeoutAndAnIdleOneIsDropped()
        {
            var active = host.Send("DBWebsite/home/index").Id;
            var idle = host.Send("DBWebsite/home/index").Id;

            // 12 waits of 500 ms add up to 6 seconds, three times the 2 second timeout; the active
            // id is used every half second, while the idle id sits unused the whole time.
            for (int i = 0; i < 12; i++)
            {
                Thread.Sleep(500);
                Assert.Equal(active, host.Send("DBWebsite/home/index", id: active).Id);
            }

            // A different id means the server dropped the idle session and issued a new one.
            Assert.NotEqual(idle, host.Send("DBWebsite/home/index", id: idle).Id);
        }

        [Fact]
        public void PerlPageLeavesADirectiveOutsideACommentAndFindsPerlOnThePath()
        {
            var perl = host.Send("DBTestsite/home/perltest").Body;

            // The paragraph inserted by Copy must come through as text.
            Assert.Contains("<p>#exec cgi=\"test.pl\" as text</p>", perl);
            Assert.Contains("<p>Hello from Perl", perl);
        }
    }
}
