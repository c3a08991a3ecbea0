using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace cmarcedit.Tests
{
    // Runs against the stand-in label server, started here on a free port with a profile that points at it.
    public class LinkTests : Cli, IDisposable
    {
        readonly Process server;
        const string Rec = "=LDR  00000nam\\a2200000\\\\\\4500\n=001  ocm123\n=035  \\\\$a(OCoLC)ocm456\n=100  1\\$aSmith, John,$d1950-\n=245  10$aTitle.\n" +
            "=336  \\\\$atext$2rdacontent\n=650  \\0$aCats$xHistory.\n=650  \\2$aCats.\n=650  \\7$aDogs.$2fast\n=650  \\0$aUnknown.\n=700  1\\$aSmith, John,$d1950-\n\n";

        public LinkTests()
        {
            // Binding port 0 lets the system pick a free port, which is released so the server can
            // take it.
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            // Keys are label/heading. The lcsh heading joins subdivisions with --, which matches
            // 650 $aCats$xHistory.
            Write("ld.tsv", "lcnaf\tSmith, John, 1950-\thttp://id/n1\nviaf\tSmith, John, 1950-\thttp://viaf/1\nlcsh\tCats--History\thttp://id/sh1\n" +
                "mesh\tCats\thttp://mesh/D1\nfast\tDogs\thttp://fast/f1\nrdacontent\ttext\thttp://id/txt\nworldcat\t123\thttp://wc/w123\nworldcat\t456\thttp://wc/w456\n");
            string profile = "<marcedit_linked_data_profile><collections>";
            foreach (string l in "lcnaf lcsh mesh fast rdacontent viaf worldcat".Split(' '))
                profile += "<collection><name>" + l.ToUpper() + "</name><label>" + l + "</label><uri>http://127.0.0.1:" + port + "/" + l + "/</uri></collection>";
            Write("prof.xml", profile + "</collections></marcedit_linked_data_profile>");
            server = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "linkeddata.exe") + " " + port + " " + P("ld.tsv"))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Waiting for the Listening line ensures the server accepts requests before the test
            // runs.
            server.StandardOutput.ReadLine();
            Write("in.mrk", Rec);
        }

        public void Dispose() { server.Kill(); }

        [Fact]
        public void Collections_of_the_shipped_profile_or_rules_file()
        {
            string s = Run("-collections");
            Assert.Contains("Collection Name: Library of Congress Name Authority File\nCollection Identifier: lcnaf", s);
            Assert.Contains("Collection Identifier: worldcat", s);
            Assert.Contains("Collection Name: FAST\nCollection Identifier: fast", Run("-collections", "-rules", "prof.xml"));
        }

        [Fact]
        public void Buildlinks_on_mrk_and_mrc()
        {
            string s = Run("-s", "in.mrk", "-d", "out.mrk", "-buildlinks", "-options", "lcid,autodetect,viaf:dnb,oclcworkid,3xx", "-rules", "prof.xml");
            Assert.Contains("Processing Record #: 1...Please Wait.\nLinked Data Process has been completed.", s);
            // Expected: a 024 work URI from 001 ocm123, $0 links on 100, 336 and each matched 650,
            // only a VIAF link on 700, and nothing on Unknown, which the server answers with 404.
            Assert.Equal(Rec.Replace("=035", "=024  7\\$ahttp://wc/w123$2uri\n=035").Replace("1950-\n=245", "1950-$0http://id/n1$0http://viaf/1\n=245")
                .Replace("rdacontent", "rdacontent$0http://id/txt").Replace("History.", "History.$0http://id/sh1").Replace("\\2$aCats.", "\\2$aCats.$0http://mesh/D1")
                .Replace("Dogs.$2fast", "Dogs.$2fast$0http://fast/f1").Replace("1950-\n\n", "1950-$0http://viaf/1\n\n"), Read("out.mrk"));
            Run("-s", "in.mrk", "-d", "in.mrc", "-make");
            Run("-s", "in.mrc", "-d", "out.mrc", "-buildlinks", "-options", "lcid", "-rules", "prof.xml");
            Run("-s", "out.mrc", "-d", "back.mrk", "-break");
            Assert.Contains("=100  1\\$aSmith, John,$d1950-$0http://id/n1\n", Read("back.mrk"));
            // Without -options the run refuses.
            Assert.Contains("You must define linking options.", Run("-s", "in.mrk", "-d", "x.mrk", "-buildlinks"));
        }

        [Fact]
        public void Existing_links_limit_and_035_work_id()
        {
            Write("in.mrk", Rec.Replace("1950-\n=245", "1950-$0http://id/n1\n=245"));
            Run("-s", "in.mrk", "-d", "out.mrk", "-buildlinks", "-options", "lcid,oclcworkid:035", "-rules", "prof.xml");
            // oclcworkid:035 takes the number 456 from 035 instead of 123 from 001.
            Assert.Contains("=024  7\\$ahttp://wc/w456$2uri", Read("out.mrk"));
            // The existing link is not added a second time.
            Assert.Contains("=100  1\\$aSmith, John,$d1950-$0http://id/n1\n", Read("out.mrk"));
            Run("-s", "in.mrk", "-d", "out.mrk", "-buildlinks", "-options", "autodetect,limit:mesh,viaf:all", "-rules", "prof.xml");
            string s = Read("out.mrk");
            // limit:mesh links only the 650 with second indicator 2, and the other subjects stay
            // unchanged.
            Assert.Contains("=650  \\2$aCats.$0http://mesh/D1", s);
            Assert.Contains("=650  \\0$aCats$xHistory.\n", s);
            Assert.Contains("=650  \\0$aUnknown.\n", s);
            // No VIAF URI appears, even with viaf:all.
            Assert.DoesNotContain("viaf", s);
        }

        [Fact]
        public void Task_action_uses_the_user_profile()
        {
            Directory.CreateDirectory(P("marcedit/configs"));
            // The task reads the linked data profile from the user's configs folder, so no -rules
            // argument is passed.
            File.Copy(P("prof.xml"), P("marcedit/configs/linked_data_profile.xml"));
            string s = Task("linkeddata\t1\t0\t1\t1\t001\t0\n", Rec);
            Assert.Contains("Build Links Process has completed.", Output);
            Assert.Contains("=100  1\\$aSmith, John,$d1950-$0http://id/n1$0http://viaf/1\n", s);
            Assert.Contains("=024  7\\$ahttp://wc/w123$2uri", s);
            Assert.Contains("=650  \\0$aCats$xHistory.\n", s);
        }
    }
}
