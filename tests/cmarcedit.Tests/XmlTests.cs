using System.IO;
using System.Linq;
using Xunit;

namespace cmarcedit.Tests
{
    public class XmlTests : Cli
    {
        const string Titles = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:m='http://www.loc.gov/MARC21/slim'>" +
            "<xsl:template match='/'><titles><xsl:for-each select='//m:datafield[@tag=\"245\"]'><t><xsl:value-of select='m:subfield[@code=\"a\"]'/></t>" +
            "</xsl:for-each></titles></xsl:template></xsl:stylesheet>";
        const string Books = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'>" +
            "<collection xmlns='http://www.loc.gov/MARC21/slim'><xsl:for-each select='//book'><record><leader>00000nam a2200000   4500</leader>" +
            "<datafield tag='245' ind1='0' ind2='0'><subfield code='a'><xsl:value-of select='title'/></subfield></datafield></record>" +
            "</xsl:for-each></collection></xsl:template></xsl:stylesheet>";
        const string BookXml = "<books><book><title>One</title></book><book><title>Two</title></book></books>";

        string Break(string mrc) { Run("-s", mrc, "-d", "out.mrk", "-break"); return Read("out.mrk"); }

        [Fact]
        public void Marcxml_and_back()
        {
            byte[] mrc = File.ReadAllBytes(MakeMrc());
            Assert.Contains("2 records have been processed", Run("-s", "a.mrc", "-d", "a.xml", "-marcxml"));
            string x = Read("a.xml");
            Assert.Contains("<marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\">", x);
            Assert.Contains("<marc:leader>00139nam a22", x);
            Assert.Contains("<marc:subfield code=\"a\">Smi\u0301th, Jo$hn{x}</marc:subfield>", x);
            Assert.Contains("2 records have been processed", Run("-s", "a.xml", "-d", "m.mrc", "-xmlmarc", "-marc8"));
            Assert.Equal(mrc, File.ReadAllBytes(P("m.mrc")));
            Run("-s", "a.xml", "-d", "u.mrc", "-xmlmarc", "-utf8");
            Assert.Contains("=100  1\\$aSmi\u0301th", Break("u.mrc"));
        }

        [Fact]
        public void Batch_marcxml_xmlmarc_marctoxml_xmltomarc()
        {
            Directory.CreateDirectory(P("in"));
            MakeMrc("in/a.mrc");
            Write("in/b.xml", BookXml);
            Write("t.xsl", Titles);
            Write("b.xsl", Books);
            Assert.Contains("1 files have been generated", Run("-s", "in", "-d", ".mrc", "-marcxml", "-batch"));
            Assert.Contains("<marc:record>", Read("in/processed_files/a.xml"));
            Assert.Contains("2 records have been processed", Run("-s", "in", "-d", "b.xml", "-xmltomarc", "-batch", "-xslt", "b.xsl"));
            Assert.Contains("=245  00$aTwo", Break("in/processed_files/b.mrc"));
            File.Copy(P("in/processed_files/a.xml"), P("in/c.xml"));
            Assert.Contains("1 files have been generated", Run("-s", "in", "-d", "c.xml", "-xmlmarc", "-batch"));
            Assert.Contains("=001  ocm1", Break("in/processed_files/c.mrc"));
            Assert.Contains("2 records have been processed", Run("-s", "in", "-d", ".mrc", "-marctoxml", "-batch", "-xslt", "t.xsl"));
            Assert.Contains("<t>Second.</t>", Read("in/processed_files/a.xml"));
        }

        [Fact]
        public void Xslt_conversions()
        {
            MakeMrc();
            Write("t.xsl", Titles);
            Write("b.xsl", Books);
            Write("books.xml", BookXml);
            Run("-s", "a.mrc", "-d", "t.xml", "-marctoxml", "-xslt", "t.xsl");
            Assert.Contains("<t>Title /</t><t>Second.</t>", Read("t.xml"));
            Assert.Contains("2 records have been processed", Run("-s", "books.xml", "-d", "b.mrc", "-xmltomarc", "-xslt", "b.xsl"));
            Assert.Contains("=245  00$aOne", Break("b.mrc"));
            Run("-s", "a.mrc", "-d", "a.xml", "-marcxml");
            Assert.Contains("1 records have been processed", Run("-s", "a.xml", "-d", "x.xml", "-xml", "-xslt", "t.xsl"));
            Assert.Contains("<t>Title /</t>", Read("x.xml"));
            Run("-s", "books.xml", "-d", "m.mrc", "-xmlmarc", "-mxslt", "b.xsl");
            Assert.Contains("=245  00$aTwo", Break("m.mrc"));
            Assert.Contains("nothere.xsl was unable to be located.  Stopping.", Run("-s", "a.xml", "-d", "x.xml", "-xml", "-xslt", "nothere.xsl"));
        }

        [Fact]
        public void Marcxml_with_or_without_prefix_and_bad_xml()
        {
            Write("p.xml", "<marc:collection xmlns:marc='http://www.loc.gov/MARC21/slim'><marc:record><marc:leader>00000nam a2200000   4500</marc:leader>" +
                "<marc:controlfield tag='001'>p1</marc:controlfield></marc:record></marc:collection>");
            Write("n.xml", "<record xmlns='http://www.loc.gov/MARC21/slim'><leader>00000nam a2200000   4500</leader><datafield tag='500' ind1=' ' ind2=' '>" +
                "<subfield code='a'>Note</subfield></datafield></record>");
            Run("-s", "p.xml", "-d", "p.mrc", "-xmlmarc");
            Assert.Contains("=001  p1", Break("p.mrc"));
            Run("-s", "n.xml", "-d", "n.mrc", "-xmlmarc");
            Assert.Contains("=500  \\\\$aNote", Break("n.mrc"));
            Write("bad.xml", "<record><leader>");
            Assert.Contains("Error Number: 3", Run("-s", "bad.xml", "-d", "b.mrc", "-xmlmarc"));
        }

        [Fact]
        public void Json_round_trip()
        {
            MakeMrc();
            Run("-s", "a.mrc", "-d", "u.mrc", "-character", "-utf8");
            Assert.Contains("2 records have been processed", Run("-s", "a.mrc", "-d", "a.json", "-marc2json"));
            string j = Read("a.json");
            Assert.Contains("\"001\": \"ocm1\"", j);
            Assert.Contains("\"ind1\": \"1\"", j);
            Assert.Contains("\"a\": \"Smi\u0301th, Jo$hn{x}\"", j);
            Assert.Contains("2 records have been processed", Run("-s", "a.json", "-d", "j.mrc", "-json2marc"));
            Assert.Equal(File.ReadAllBytes(P("u.mrc")), File.ReadAllBytes(P("j.mrc")));
            Write("bad.json", "[{\"leader\":");
            Assert.Contains("Error Number: 3", Run("-s", "bad.json", "-d", "b.mrc", "-json2marc"));
        }
    }
}
