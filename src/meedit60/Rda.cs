using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    // AACR2 to RDA: the rdahelper action.
    public partial class meedit60
    {
        /// <summary>
        /// f337_338 switches both 337 and 338, and fGMD governs rules whose condition tests 245$h.
        /// </summary>
        public class RDAFields
        {
            public bool f336, f337_338, f344, f345, f346, f347, f380, f381, fQualified_Info, f040, f260, dGMD, fGMD, fAbbrev, f264_sign, f502;
        }

        // A condition of rda_fields.txt: "*", "TAG/pos=chars" (that position is one of chars) or "TAG$code=text" (a subfield contains text).
        static bool Holds(List<string> rec, string sCond)
        {
            if (sCond == "*") return true;
            Match m = Regex.Match(sCond, "^(.{3})([/$])([^=]*)=(.*)$");
            string f = rec.FirstOrDefault(l => Is(l, m.Groups[1].Value));
            if (!m.Success || f == null) return false;
            // Backslash, the mnemonic blank, becomes a space so that chars can list one. Only the
            // first field of the tag is tested.
            string d = Data(f).Replace('\\', ' ');
            if (m.Groups[2].Value == "/")
            {
                int pos = int.Parse(m.Groups[3].Value);
                return pos < d.Length && m.Groups[4].Value.IndexOf(d[pos]) > -1;
            }
            // The subfield code is matched case-sensitively and the text case-insensitively.
            return Subs(Data(f)).Any(s => s.StartsWith(m.Groups[3].Value) && s.IndexOf(m.Groups[4].Value, StringComparison.OrdinalIgnoreCase) > -1);
        }

        // Edits the subfields of each field of the tag in the record.
        static void Subfields(List<string> rec, string sTag, Func<List<string>, List<string>> edit)
        {
            // The first six characters, "=TAG  ", are kept, and fields with fewer than two data
            // characters are skipped.
            for (int j = 0; j < rec.Count; j++)
                if (Is(rec[j], sTag) && Data(rec[j]).Length >= 2)
                    rec[j] = rec[j].Substring(0, 6) + Join(Data(rec[j]), edit(Subs(Data(rec[j]))));
        }

        public void AACR2TwoRDA(string sSource, string sDest, RDAFields f, string sAbbrev, string sFields, ref int iCount)
        {
            // Rule lines are tag, condition and field text; abbreviation lines are comma-separated
            // tags, abbreviation and replacement. Lines with fewer than three tab-separated
            // columns are dropped.
            string[][] rules = File.ReadAllLines(sFields, Encoding.UTF8).Select(l => l.Split('\t')).Where(p => p.Length > 2).ToArray();
            string[][] abbrevs = File.ReadAllLines(sAbbrev, Encoding.UTF8).Select(l => l.Split('\t')).Where(p => p.Length > 2).ToArray();
            Dictionary<string, bool> on = new Dictionary<string, bool> { { "336", f.f336 }, { "337", f.f337_338 }, { "338", f.f337_338 },
                { "344", f.f344 }, { "345", f.f345 }, { "346", f.f346 }, { "347", f.f347 }, { "380", f.f380 }, { "381", f.f381 } };
            int n = 0;
            List<List<string>> recs = mengine60.Marc.Records(sSource);
            foreach (List<string> rec in recs)
            {
                string before = string.Join(NL, rec);
                foreach (string tag in on.Keys)
                {
                    // A tag already in the record is never added; otherwise the first rule in file
                    // order that is switched on and whose condition holds wins.
                    string[] rule = Has(rec, tag) ? null : rules.FirstOrDefault(r => r[0] == tag && (r[1].StartsWith("245$h") ? f.fGMD : on[tag]) && Holds(rec, r[1]));
                    if (rule != null) Insert(rec, "=" + tag + "  " + rule[2]);
                }
                if (f.fQualified_Info)
                    Subfields(rec, "020", s => s.Select(x => Regex.Replace(x, "^a(.*?)\\s*\\((.*)\\)\\s*$", "a$1$$q$2")).ToList());
                if (f.f040)
                {
                    // Line index 24 is leader/18, counted after the six-character "=LDR  " prefix.
                    rec[0] = rec[0].Length > 24 ? rec[0].Substring(0, 24) + "i" + rec[0].Substring(25) : rec[0];
                    Subfields(rec, "040", s =>
                    {
                        // $erda goes before the first $c or $d, or at the end if there is none,
                        // and only when no $e exists; for example, $aXX$cXX becomes $aXX$erda$cXX.
                        if (!s.Any(x => x.StartsWith("e"))) s.Insert(s.FindIndex(x => x.StartsWith("c") || x.StartsWith("d")) is int i && i > -1 ? i : s.Count, "erda");
                        return s;
                    });
                }
                if (f.f260)
                    for (int j = 0; j < rec.Count; j++)
                        if (Is(rec[j], "260"))
                        {
                            // The indicators become blank and 1 while the subfields are kept. j
                            // steps back because removing the line shifts later lines up.
                            string l = "=264  \\1" + Data(rec[j]).Substring(Math.Min(2, Data(rec[j]).Length));
                            rec.RemoveAt(j);
                            Insert(rec, l);
                            j--;
                        }
                if (f.f264_sign)
                    foreach (string l in rec.Where(l => Is(l, "260") || (Is(l, "264") && Data(l).StartsWith("\\1"))).ToList())
                    {
                        // Finds a c directly before four digits inside $c, so "$cc1999." becomes
                        // "$c[1999]." and a 264 \4 $c©1999 is added.
                        Match m = Regex.Match(l, "(\\$c(?:[^$]*\\W)?)c(\\d{4})");
                        if (!m.Success) continue;
                        rec[rec.IndexOf(l)] = l.Substring(0, m.Index) + m.Groups[1].Value + "[" + m.Groups[2].Value + "]" + l.Substring(m.Index + m.Length);
                        // Line index 15 is leader/09, where a marks Unicode, so © is written as a
                        // character; otherwise the {copy} mnemonic is used.
                        Insert(rec, "=264  \\4$c" + (rec[0].Length > 15 && rec[0][15] == 'a' ? "\u00A9" : "{copy}") + m.Groups[2].Value);
                    }
                if (f.dGMD)
                    Subfields(rec, "245", s =>
                    {
                        int i = s.FindIndex(x => x.StartsWith("h"));
                        if (i < 0) return s;
                        // The removed $h's trailing ISBD mark moves to the previous subfield:
                        // $aTitle$h[sound recording] /$cBy me. becomes $aTitle /$cBy me.
                        if (i > 0) s[i - 1] += Regex.Match(s[i], "\\s*[/:;=.]$").Value;
                        s.RemoveAt(i);
                        return s;
                    });
                if (f.fAbbrev)
                    foreach (string[] a in abbrevs)
                        foreach (string tag in a[0].Split(','))
                            Subfields(rec, tag.Trim(), s => s.Select(x => x.Substring(0, 1) + Regex.Replace(x.Substring(1), "(?<!\\w)" + Regex.Escape(a[1]) + "(?!\\w)", a[2].Replace("$", "$$"))).ToList());
                if (f.f502)
                    Subfields(rec, "502", s => s.Select(x => Regex.Replace(x, "^aThesis\\s*\\((.+?)\\)\\s*--\\s*(.+?),\\s*(\\d{4})\\.?$", "b$1$$c$2$$d$3")).ToList());
                if (string.Join(NL, rec) != before) n++;
            }
            iCount = n;
            Save(recs, sDest);
        }
    }
}
