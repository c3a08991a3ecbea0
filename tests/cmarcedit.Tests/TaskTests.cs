using System.IO;
using Xunit;

namespace cmarcedit.Tests
{
    public class TaskTests : Cli
    {
        const string Rec = "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  ocm1\n=100  1\\$aSmith, John.$d1950-\n=245  10$aThe title /$cBy me.\n" +
            "=500  \\\\$aA note.\n=500  01$aOther title.\n=650  \\0$aCats.\n\n=LDR  00000nam\\\\2200000\\\\\\4500\n=001  ocm2\n=245  00$aSecond title.\n=590  \\\\$aLocal.\n\n";

        [Fact]
        public void Task_runs_in_process_and_through_MarcEdit_exe()
        {
            string inProcess = Task("replace\tCats\tDogs\t0\n", Rec);
            Assert.Contains("=650  \\0$aDogs.", inProcess);
            string s = Run("-s", "in.mrk", "-d", "out2.mrk", "-task", "t.txt");
            Assert.Contains("MarcEdit.exe /task \"t.txt\"", s);
            Assert.Contains("Results: 1 modifications were made.", s);
            Assert.Equal(inProcess, Read("out2.mrk"));
        }

        [Fact]
        public void Replace_plain_regex_case_and_field()
        {
            Assert.Contains("=245  10$aThe Name /", Task("replace\tTITLE\tName\t0\n", Rec));
            Assert.Contains("Results: 3 modifications", Output);
            Assert.Contains("=001  ocm1", Task("replace\tTITLE\tName\t2\n", Rec));
            Assert.Contains("Results: 0 modifications", Output);
            Assert.Contains("=100  1\\$aSmith, J.$d1950-", Task("replace\t(J)ohn\\.\t$1.\t1\n", Rec));
            string s = Task("replace\ttitle\tName\t0\t245\t0\n", Rec);
            Assert.Contains("=245  00$aSecond Name.", s);
            Assert.Contains("=500  01$aOther title.", s);
        }

        [Fact]
        public void Add_every_record_or_only_without_the_tag()
        {
            string s = Task("add\t590\t\\\\$aFrom {current_filename}.\t0\n", Rec);
            Assert.Contains("=500  01$aOther title.\n=590  \\\\$aFrom in.mrk.\n=650", s);
            Assert.Contains("=590  \\\\$aLocal.\n=590  \\\\$aFrom in.mrk.", s);
            s = Task("add\t590\t\\\\$aNew.\t1\n", Rec);
            Assert.Contains("1 modifications were made.", Output);
            Assert.Contains("=590  \\\\$aLocal.\n\n", s);
            Task("add\t590\t\\\\$aNew.\t0\tnot there\n", Rec);
            Assert.Contains("0 modifications were made.", Output);
            Task("add\t590\t\\\\$aNew.\tx\n", Rec);
            Assert.Contains("Error processing Task.", Output);
        }

        [Fact]
        public void Delete_by_text_regex_and_indicators()
        {
            Assert.DoesNotContain("A note.", Task("delete\t500\tnote\t0\n", Rec));
            Assert.Contains("Other title.", Task("delete\t500\tnote\t0\n", Rec));
            Assert.DoesNotContain("=500", Task("delete\t500\t\\$a[AO]\t1\n", Rec));
            string s = Task("delete\t500\t*1\t0\ttrue\ttrue\n", Rec);
            Assert.DoesNotContain("Other title", s);
            Assert.Contains("A note.", s);
            Assert.Contains("=500  01", Task("delete\t500\t*1\t0\ttrue\tfalse\n", Rec));
        }

        [Fact]
        public void Copy_whole_field_subfield_and_omit()
        {
            Assert.Contains("=700  1\\$aSmith, John.$d1950-", Task("copy\t100\t\t700\n", Rec));
            Assert.Contains("=700  1\\$aSmith, John.\n", Task("copy\t100\t$a\t700\n", Rec));
            Assert.Contains("=590  01$aOther title.\n=650", Task("copy\t500\tOther\t590\n", Rec));
            string s = Task("copy\t245\t$a\t590\t\t-\ttrue\n", Rec);
            Assert.Contains("=590  10$aThe title /", s);
            Assert.DoesNotContain("=590  00", s);
        }

        [Fact]
        public void Editfield_and_indicator()
        {
            string s = Task("editfield\t001\to(c)m\t0\tX$1\t0-2\neditfield\t500\t^01\t1\t\\\\2\neditfield\t245\t^\\$aThe\t0\t$$aA\nindicator\t650\t\\*\t-\t*7\n", Rec);
            Assert.Contains("=001  Xc1", s);
            Assert.Contains("=500  \\\\2$aOther title.", s);
            Assert.Contains("=245  10$aA title /", s);
            Assert.Contains("=650  \\7$aCats.", s);
        }

        [Fact]
        public void Task_list_removeblanklines_cleansmartcharacters_and_inputbox()
        {
            Directory.CreateDirectory(P("marcedit/tasks"));
            Write("marcedit/tasks/sub.txt", "replace\tCats\tDogs\t0\n");
            string s = Task("task_list\tsub\tsub.txt\nreplace\tDogs\t{inputbox_Animal}\t0\nremovebl" + "anklines\ncleansmartcharacters\tcleansmartcharacters.txt\n",
                Rec.Replace("The title", "The \u201Ctitle\u201D\u00A0\u2014 x").Replace("=590  \\\\$aLocal.\n", "=590  \n=591  \\\\$aKept.\n\n\n"), "Birds\n");
            Assert.Contains("Enter data for Animal", Output);
            Assert.Contains("=650  \\0$aBirds.", s);
            Assert.Contains("=245  10$aThe \"title\" -- x /", s);
            Assert.Contains("Characters Changed: 4", Output);
            Assert.DoesNotContain("=590", s);
            Assert.True(File.Exists(P("marcedit/configs/cleansmartcharacters.txt")));
        }
    }
}
