/*
 * End-to-end checks of cmarcedit's core commands on the two Mrk records. They cover prompted mode,
 * break/make round trips, mnemonic and MARC-8/UTF-8 conversion, malformed input, batch mode,
 * character conversion, viewing and split/join.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace cmarcedit.Tests
{
    public class CoreTests : Cli
    {
        [Fact]
        public void Help_and_prompted_mode()
        {
            Assert.Contains("-break:\tSpecifies MarcBreaker", Run("-help"));
            Write("a.mrk", Mrk);
            // With no arguments, the answers come from stdin, one per line.
            Assert.Contains("2 records have been processed", RunIn("a.mrk\nb.mrc\nboth\nmake\n"));
            // A binary record starts with its length as five zero-padded digits.
            Assert.StartsWith("00", Encoding.ASCII.GetString(File.ReadAllBytes(P("b.mrc"))));
        }

        [Fact]
        public void Break_then_make_gives_back_the_records()
        {
            byte[] mrc = File.ReadAllBytes(MakeMrc());
            Assert.Contains("2 records have been processed", Run("-s", "a.mrc", "-d", "b.mrk", "-break"));
            Run("-s", "a.mrc", "-d", "raw.mrk", "-break", "-raw");
            // -raw gives the same text as the default break for these records.
            Assert.Equal(Read("b.mrk"), Read("raw.mrk"));
            Assert.Contains("=100  1\\$aSm{acute}ith, Jo{dollar}hn{lcub}x{rcub}", Read("b.mrk"));
            Run("-s", "b.mrk", "-d", "c.mrc", "-make");
            // Making the broken text again must give back the same bytes as the first make.
            Assert.Equal(mrc, File.ReadAllBytes(P("c.mrc")));
        }

        [Fact]
        public void Mnemonics_are_undone_in_binary()
        {
            // Code page 28591 maps each byte to one character, so byte values can be checked as
            // chars.
            string s = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(MakeMrc()));
            // {acute} becomes byte E2 before the i it modifies, {dollar} becomes $, and {lcub} and
            // {rcub} become braces; \x1E ends the field.
            Assert.Contains("1 \x1F" + "aSm\xE2ith, Jo$hn{x}\x1E", s);
            Assert.StartsWith("00", s);
            Assert.Contains("nam  22", s);
            // \x1D ends each record, so the two records give two of them.
            Assert.Equal(2, s.Count(c => c == '\x1D'));
        }

        [Fact]
        public void Marc8_to_utf8_and_back_flips_the_diacritic()
        {
            MakeMrc();
            Run("-s", "a.mrc", "-d", "u.mrk", "-break", "-utf8");
            Assert.Contains("=LDR  00139nam\\a22", Read("u.mrk"));
            // In UTF-8 the combining acute U+0301 follows its base letter, the reverse of the
            // MARC-8 order, and the leader gets a at leader/09.
            Assert.Contains("$aSmi\u0301th", Read("u.mrk"));
            Run("-s", "u.mrk", "-d", "u.mrc", "-make");
            Run("-s", "u.mrc", "-d", "m.mrk", "-break", "-marc8");
            Assert.Contains("$aSm{acute}ith", Read("m.mrk"));
            Assert.Contains("=LDR  00140nam\\\\22", Read("m.mrk"));
            Run("-s", "u.mrk", "-d", "m.mrc", "-make", "-marc8");
            Assert.Contains("Sm\xE2ith", Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(P("m.mrc"))));
            Run("-s", "a.mrc", "-d", "w.mrk", "-break", "-utf8", "-encoding", "1252");
            // With encoding 1252, byte E2 is read as â rather than as a MARC-8 acute.
            Assert.Contains("$aSm\u00E2ith", Read("w.mrk"));
        }

        [Fact]
        public void Malformed_record_stops_without_pd_and_is_noted_with_it()
        {
            byte[] good = File.ReadAllBytes(MakeMrc());
            // The file is good + malformed + good, so the malformed record is the third of five.
            File.WriteAllBytes(P("bad.mrc"), good.Concat(Encoding.ASCII.GetBytes("0012xnam  2200025   4500\x1e\x1d")).Concat(good).ToArray());
            Assert.Contains("Error Number: 2", Run("-s", "bad.mrc", "-d", "b.mrk", "-break"));
            string s = Run("-s", "bad.mrc", "-d", "b.mrk", "-break", "-pd");
            Assert.Contains("Record 3 is malformed", s);
            // With -pd, four of the five records are written, and the note also goes into the text
            // output.
            Assert.Contains("4 records have been processed", s);
            Assert.Contains("** Record 3 is malformed", Read("b.mrk"));
        }

        [Fact]
        public void Batch_break_and_make_write_processed_files()
        {
            Directory.CreateDirectory(P("in"));
            MakeMrc("in/x.mrc");
            File.Copy(P("src.mrk"), P("in/y.mrk"));
            // In batch mode, -d gives the suffix of the files to take, so only x.mrc is broken and
            // then only y.mrk is made.
            Assert.Contains("1 files have been generated", Run("-s", "in", "-d", ".mrc", "-break", "-batch"));
            Assert.Contains("1 files have been generated", Run("-s", "in", "-d", ".mrk", "-make", "-batch"));
            Assert.Equal(new[] { "x.mrk", "y.mrc" }, Directory.GetFiles(P("in/processed_files")).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void Character_converts_and_refuses_same_file()
        {
            MakeMrc();
            Assert.Contains("Records have been processed.", Run("-s", "a.mrc", "-d", "u.mrc", "-character", "-utf8"));
            Run("-s", "u.mrc", "-d", "u.mrk", "-break");
            Assert.Contains("Smi\u0301th", Read("u.mrk"));
            Assert.Contains("cannot be identical", Run("-s", "u.mrc", "-d", "u.mrc", "-character"));
        }

        [Fact]
        public void View_prints_a_buffer_or_pretty_text()
        {
            MakeMrc();
            // -buffer 10 prints the first ten characters of the record.
            Assert.Contains("00139nam  \n", Run("-s", "a.mrc", "-view", "-buffer", "10"));
            string s = Run("-s", "a.mrc", "-view", "-pretty", "-buffer", "all");
            Assert.Contains("=001  ocm1", s);
            Assert.Contains("=245  00$aSecond.", s);
        }

        [Fact]
        public void Split_then_join()
        {
            byte[] mrc = File.ReadAllBytes(MakeMrc());
            // One record per file gives two files, and joining them must be byte-identical to the
            // source.
            Assert.Contains("2 files have been generated", Run("-s", "a.mrc", "-d", "parts", "-split", "-records", "1"));
            Run("-s", "parts/msplit00000000.mrc;parts/msplit00000001.mrc", "-d", "j.mrc", "-join");
            Assert.Equal(mrc, File.ReadAllBytes(P("j.mrc")));
        }
    }
}
