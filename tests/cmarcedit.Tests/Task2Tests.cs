using Xunit;

namespace cmarcedit.Tests
{
    public class Task2Tests : Cli
    {
        const string Rec = "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  ocm1\n=034  1\\$aa$dW0950000$eW0940000$fN0450000$gS0443000\n" +
            "=100  1\\$aSMITH, JOHN.$d1950-\n=245  10$aTHE TITLE (2nd ed.) /$cby me.\n=260  \\\\$aChicago :$bPub,$c1999.\n" +
            "=500  \\\\$aA note.$5DLC$5XYZ$5DLC\n=650  \\0$aCats$xHistory.\n=650  \\7$aDogs$xFood.$2fast\n\n" +
            "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  ocm2\n=245  00$aSecond title.\n\n";

        [Fact]
        public void Subfield_edit_plain_regex_case_control_and_advanced()
        {
            Assert.Contains("=245  10$aA TITLE (2nd ed.) /$cby me.", Task("subfield_edit\t245\t$a\tTHE\tA\t0\n", Rec));
            Assert.Contains("=245  00$aSecond title.", Task("subfield_edit\t245\ta\tTITLE\tName\t0\n", Rec));
            Assert.Contains("=245  00$aSecond Name.", Task("subfield_edit\t245\ta\tTITLE\tName\t1\n", Rec));
            Assert.Contains("=100  1\\$aSMITH, J.$d1950-", Task("subfield_edit\t100\t\t(J)OHN\\.\t$1.\t0\n", Rec));
            string s = Task("subfield_edit\tLDR\t6-7\t\tcm\t0\nsubfield_edit\t001\t\tocm\tocn\t0\n", Rec);
            Assert.Contains("=LDR  00000ncm\\\\2200000", s);
            Assert.Contains("=001  ocn2", s);
            Assert.Contains("=650  \\0$aCats and dogs$xHistory.", Task("subfield_edit\t650\t\t(Cats)\\$x\t$1 and dogs$$x\t103|0\n", Rec));
        }

        [Fact]
        public void Case_actions()
        {
            string s = Task("lowercase\t100$a\nuppercase\t245$c\ntitlecase\t650$x\ninitialcase\t245$a\ninitialcharactercase\t260$a\nlowercase\t500\n",
                Rec.Replace("Chicago", "chicago"));
            Assert.Contains("=100  1\\$asmith, john.$d1950-", s);
            Assert.Contains("=245  10$aThe title (2nd ed.) /$cBY ME.", s);
            Assert.Contains("=650  \\7$aDogs$xFood.$2fast", s);
            Assert.Contains("=260  \\\\$aChicago :", s);
            Assert.Contains("=500  \\\\$aA note.", s);
            Assert.Contains("=245  00$aSECOND TITLE :)", Task("uppercase\t245$a\n", Rec.Replace("Second title.", "Second title :)")));
        }

        [Fact]
        public void Subfield_remove_whole_or_text_with_count()
        {
            Assert.Contains("=500  \\\\$aA note.$5XYZ\n", Task("subfield_remove\t500\t5\tDLC\t107|0\n", Rec));
            Assert.Contains("=500  \\\\$aA note.$5XYZ$5DLC\n", Task("subfield_remove\t500\t5\tDLC\t107|1\n", Rec));
            Assert.Contains("=500  \\\\$aA note.\n", Task("subfield_remove\t500\t5\t\t107|0\n", Rec));
            Assert.Contains("=500  \\\\$aA .$5DLC$5XYZ$5DLC\n", Task("subfield_remove\t500\ta\tnote\t0\n", Rec));
            Task("subfield_remove\t500\t5\tD\t0|0\n", Rec);
            Assert.Contains("2 modifications", Output);
        }

        [Fact]
        public void Swap_move_copy_condition_and_reverse()
        {
            string s = Task("swap\t650\tx\t651\ta\t\\\t0\t2\t0\t0\t1\tfast\n", Rec);
            Assert.Contains("=650  \\7$aDogs$2fast\n=651  \\0$aFood.", s);
            Assert.Contains("=650  \\0$aCats$xHistory.", s);
            s = Task("swap\t650\t\t651\t\t\\\t0\t2\t0\t0\t1\tfast\t1\t0\t1\n", Rec);
            Assert.Contains("=650  \\0$aCats$xHistory.\n=650  \\7$aDogs$xFood.$2fast\n=651  \\0$aCats$xHistory.\n\n", s);
            s = Task("swap\t500\t**\t590\t\t\\\t\\\t\t0\t0\n", Rec);
            Assert.DoesNotContain("=500", s);
            Assert.Contains("=590  \\\\$aA note.$5DLC$5XYZ$5DLC", s);
        }

        [Fact]
        public void Buildnewfield_fills_values()
        {
            string s = Task("buildnewfield\t=590  \\\\$aBy {100$a.lower()} in {260$c}{001.upper()}\t0\t0\n", Rec);
            Assert.Contains("=590  \\\\$aBy smith, john. in 1999.OCM1", s);
            Assert.Contains("1 modifications have been made.", Output);
            s = Task("buildnewfield\t=856  40$u{245$ac}\t1\t1\n", Rec);
            Assert.Contains("=856  40$uTHE%20TITLE%20%282nd%20ed.%29%20%2F%20by%20me.", s);
            Assert.Contains("=856  40$uSecond%20title.", s);
            s = Task("buildnewfield\t=500  \\\\$aSee {700$a}\t0\t1\t0\t1\n", Rec);
            Assert.Contains("=500  \\\\$aSee \n", s);
            Assert.DoesNotContain("$aA note.", s);
            Task("buildnewfield\t=500  \\\\$aSee {700$a}\t0\t0\t0\t0\n", Rec);
            Assert.Contains("0 modifications", Output);
            s = Task("buildnewfield\t=500  \\\\$a{001.trim()}\t0\t0\t1\t0\n", Rec);
            Assert.Contains("=500  \\\\$aocm2", s);
            Assert.DoesNotContain("$aocm1", s);
        }

        [Fact]
        public void Converttodecimal_and_its_failure()
        {
            Assert.Contains("=034  1\\$aa$d-95$e-94$f45$g-44.5", Task("converttodecimal\t034:d:e:f:g\n", Rec));
            Assert.Contains("4 modifications made.", Output);
            Task("converttodecimal\t034\n", Rec);
            Assert.Contains("Function requires the definition of a field and four coordinates.", Output);
        }
    }
}
