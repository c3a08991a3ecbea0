using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace cmarcedit.Tests
{
    public class ValidatorTests : Cli
    {
        const string Rules = "001\tNR\tControl number\n\n100\tNR\tMain entry\nind1\t0-3\tType\nind2\tblank\tUndefined\na\tNR\tName\n\n" +
            "245\tNR\tTITLE STATEMENT\nind1\t01\tTitle added entry\nind2\t0-9\tNonfiling\na\tNR\tTitle\nc\tNR\tStatement\n";
        const string Faulty = "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  x1\n=100  1\\$aA$aB$dC\n=245  20$aT\n=245  10$aT\n=650  \\0$aX\n\n" +
            "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  x2\n=100  0\\$aFine\n=245  10$aFine\n\n";

        [Fact]
        public void Rules_validation_reports_each_fault()
        {
            Write("rules.txt", Rules);
            Write("v.mrk", Faulty);
            MakeMrc("v.mrc", Faulty);
            Assert.Contains("Report has been saved to: r1.txt", Run("-validate", "-rules", "rules.txt", "-s", "v.mrc", "-d", "r1.txt"));
            string r = Read("r1.txt");
            Assert.Equal("Record #1 (001: x1)\n\tField 100: subfield $a is not repeatable but occurs 2 times.\n\tField 100: subfield $d is not defined.\n" +
                "\tField 245 is not repeatable but occurs 2 times.\n\tField 245: indicator 1 value '2' is not allowed.\n\tField 650 is not defined.\n\n", r);
            Run("-validate", "-rules", "rules.txt", "-s", "v.mrk", "-d", "r2.txt");
            Assert.Equal(r, Read("r2.txt"));
            Assert.Contains("Rules file cannot be left blank", Run("-validate", "-rules", "none.txt", "-s", "v.mrc", "-d", "r3.txt"));
        }

        [Fact]
        public void Binary_structure_check_and_clean()
        {
            byte[] good = File.ReadAllBytes(MakeMrc("a.mrc", Mrk.Substring(0, Mrk.IndexOf("\n\n") + 2)));
            Assert.Contains("No errors were found.", Run("-validate", "-s", "a.mrc"));
            byte[] bad = (byte[])good.Clone();
            bad[4] = (byte)'0';
            File.WriteAllBytes(P("b.mrc"), good.Concat(bad).ToArray());
            string s = Run("-validate", "-clean", "-s", "b.mrc");
            Assert.Contains("Record #2:\n\tLeader record length (00130) does not match the record's length (139).", s);
            Assert.Contains("Cleaned File: b.mrc_clean_rev.mrc", s);
            Assert.Equal(bad, File.ReadAllBytes(P("b.mrc_errors_rev.mrc")));
            Assert.Equal(good, File.ReadAllBytes(P("b.mrc_clean_rev.mrc")));
        }

        [Fact]
        public void Mnemonic_structure_check_and_clean()
        {
            Write("m.mrk", "=LDR  00000nam\\\\2200000\\\\\\4500\n=001 x1\n=245  10$aT\n\n=LDR  00000nam\\\\2200000\\\\\\4500\n=245  10$aOk\n\n=LDR  short\n=245  1$aT\n\n");
            string s = Run("-validate", "-s", "m.mrk", "-clean");
            Assert.Contains("Record #1:\n\tLine is not =TAG followed by two spaces: =001 x1", s);
            Assert.Contains("Record #3:\n\tThe record does not start with a 24-character leader: =LDR  short\n\tData field lacks two indicators and a subfield: =245  1$aT", s);
            Assert.DoesNotContain("Record #2", s);
            Assert.Equal("=LDR  00000nam\\\\2200000\\\\\\4500\n=245  10$aOk\n\n", Read("m.mrk_clean_rev.mrk"));
            Assert.StartsWith("=LDR  00000nam\\\\2200000\\\\\\4500\n=001 x1", Read("m.mrk_errors_rev.mrk"));
        }

        [Fact]
        public void Duplicate_test()
        {
            Write("u.mrk", "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  1\n=020  \\\\$a123 (pbk.)\n\n=LDR  00000nam\\\\2200000\\\\\\4500\n=001  2\n=020  \\\\$a124\n\n");
            Assert.DoesNotContain("likely", Run("-dups?", "-s", "u.mrk"));
            Write("d.mrk", Read("u.mrk").Replace("$a124", "$a123 (pbk.) "));
            Assert.Contains("This file likely has duplicate records.", Run("-dups?", "-s", "d.mrk"));
            MakeMrc("d.mrc", Read("d.mrk"));
            File.SetAttributes(P("d.mrc"), FileAttributes.ReadOnly);
            Assert.Contains("001,010,020,022,035 as match points", Run("-dups?", "-s", "d.mrc"));
        }
    }
}
