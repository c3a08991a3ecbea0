/*
 * Checks MARC files three ways: fields against a tab-separated tag rules file, binary records
 * against their leader and directory structure, and mnemonic text against its line layout. It also
 * has a quick test for identifiers repeated across records. Each check collects one record's fault
 * strings, and Note appends them under a record heading to a single StringBuilder that Report
 * writes to a temporary text file whose path is returned. The binary and mnemonic checks can also
 * split the input into clean and error files beside the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using mengine60;

namespace marcvalidator
{
    public class Validator
    {
        /// <summary>
        /// Comma-separated tags; Quick_Dup_Test takes its identifier values from fields with these
        /// tags.
        /// </summary>
        public string CONTROL_FIELDS = "001,010,020,022,035";

        /// <summary>
        /// Both readers yield Rec objects whose Fields are used here as [tag, data] string arrays.
        /// </summary>
        static IEnumerable<Rec> Records(string sFile, bool bIsBinary)
        {
            return bIsBinary ? Marc.Binary(sFile) : Marc.Mnemonic(sFile);
        }

        /// <summary>
        /// Labels a record by its 1-based position and first 001 value, e.g. "Record #3 (001:
        /// 12345)"; without a 001 it gives only "Record #3".
        /// </summary>
        static string Id(Rec r, int n)
        {
            string[] f = r.Fields.FirstOrDefault(x => x[0] == "001");
            return "Record #" + n + (f != null ? " (001: " + f[1] + ")" : "");
        }

        /// <summary>
        /// An empty builder means no record had a fault, so the report says so instead of being
        /// blank.
        /// </summary>
        static string Report(StringBuilder sb)
        {
            string sPath = Path.GetTempFileName();
            File.WriteAllText(sPath, sb.Length == 0 ? "No errors were found." + Environment.NewLine : sb.ToString());
            return sPath;
        }

        /// <summary>
        /// Records without faults add nothing; otherwise the heading, each fault on its own
        /// tab-indented line, and a blank line.
        /// </summary>
        static void Note(StringBuilder sb, string sHead, List<string> faults)
        {
            if (faults.Count > 0)
                sb.AppendLine(sHead).AppendLine("\t" + string.Join(Environment.NewLine + "\t", faults)).AppendLine();
        }

        /// <summary>
        /// Splits on the 0x1F subfield delimiter, skipping the indicator piece before the first one
        /// and dropping empty pieces: "10\x1FaTitle\x1Fb" gives [a, Title] and [b, ""].
        /// </summary>
        static IEnumerable<string[]> Subfields(string sData)
        {
            return sData.Split('\x1F').Skip(1).Where(s => s.Length > 0).Select(s => new string[] { s.Substring(0, 1), s.Substring(1) });
        }

        /// <summary>
        /// Returns true at the first tag:value key (trimmed 001 data, or $a of the other listed
        /// tags) already seen in an earlier record. Keys are deduplicated per record first, so a
        /// value repeated inside one record does not count. For example, 001 "123" in record 1 and
        /// "123 " in record 4 give true.
        /// </summary>
        public bool Quick_Dup_Test(string sFile, bool bIsBinary)
        {
            HashSet<string> seen = new HashSet<string>();
            foreach (Rec r in Records(sFile, bIsBinary))
            {
                HashSet<string> keys = new HashSet<string>();
                foreach (string[] f in r.Fields.Where(x => CONTROL_FIELDS.Split(',').Contains(x[0])))
                    foreach (string v in f[0] == "001" ? new[] { f[1] } : Subfields(f[1]).Where(s => s[0] == "a").Select(s => s[1]))
                        if (v.Trim().Length > 0) keys.Add(f[0] + ":" + v.Trim());
                foreach (string k in keys)
                    if (!seen.Add(k)) return true;
            }
            return false;
        }

        /// <summary>
        /// One tag's rules: an Ind entry left null places no limit on that indicator, and Subfields
        /// maps each defined code to whether it may repeat.
        /// </summary>
        class Rule
        {
            public bool Repeatable;
            public string[] Ind = new string[2];
            public Dictionary<string, bool> Subfields = new Dictionary<string, bool>();
        }

        // "01" lists characters, "blank" allows a blank, "0-9" is a range.
        static string Allowed(string s)
        {
            // A blank is added if "blank" appears anywhere, then ranges expand and commas and
            // spaces are skipped, so "0-2,blank" gives " 012".
            string r = s.Contains("blank") ? " " : "";
            s = s.Replace("blank", "");
            for (int i = 0; i < s.Length; i++)
            {
                if (i + 2 < s.Length && s[i + 1] == '-')
                {
                    for (char c = s[i]; c <= s[i + 2]; c++) r += c;
                    i += 2;
                }
                else if (s[i] != ',' && s[i] != ' ') r += s[i];
            }
            return r;
        }

        public string Validate_Tags(string sRules, string sSource, bool bIsBinary, ref int iError)
        {
            Dictionary<string, Rule> rules = new Dictionary<string, Rule>();
            Rule cur = null;
            // Blocks are separated by blank lines. A block's first line is the tag, with "R" in
            // the second tab column if it is repeatable. An "ind1" line sets the first indicator's
            // allowed values and any other "ind" line sets the second. Other tabbed lines give a
            // subfield code and "R" if repeatable. A tag defined twice keeps its later block.
            foreach (string line in File.ReadAllLines(sRules))
            {
                string[] p = line.Split('\t');
                if (line.Trim().Length == 0) cur = null;
                else if (cur == null) rules[p[0].Trim()] = cur = new Rule { Repeatable = p.Length > 1 && p[1].Trim() == "R" };
                else if (p[0].StartsWith("ind") && p.Length > 1) cur.Ind[p[0] == "ind1" ? 0 : 1] = Allowed(p[1]);
                else if (p.Length > 1) cur.Subfields[p[0].Trim()] = p[1].Trim() == "R";
            }
            // A missing source sets iError to 1 and returns an empty path instead of a report.
            if (!File.Exists(sSource)) { iError = 1; return ""; }
            StringBuilder sb = new StringBuilder();
            int n = 0;
            foreach (Rec r in Records(sSource, bIsBinary))
            {
                List<string> faults = new List<string>();
                n++;
                // Grouping by tag makes the repeat count the group size; control fields are then
                // only checked for being defined and repeatable.
                foreach (var g in r.Fields.GroupBy(f => f[0]))
                {
                    Rule rule;
                    if (!rules.TryGetValue(g.Key, out rule)) { faults.Add("Field " + g.Key + " is not defined."); continue; }
                    if (!rule.Repeatable && g.Count() > 1) faults.Add("Field " + g.Key + " is not repeatable but occurs " + g.Count() + " times.");
                    if (Marc.IsControl(g.Key)) continue;
                    foreach (string[] f in g)
                    {
                        // Padding makes data shorter than two characters read as blank indicators.
                        string d = f[1].PadRight(2);
                        for (int i = 0; i < 2; i++)
                            if (rule.Ind[i] != null && rule.Ind[i].IndexOf(d[i]) < 0)
                                faults.Add("Field " + g.Key + ": indicator " + (i + 1) + " value '" + d[i] + "' is not allowed.");
                        foreach (var s in Subfields(f[1]).GroupBy(x => x[0]))
                        {
                            if (!rule.Subfields.ContainsKey(s.Key)) faults.Add("Field " + g.Key + ": subfield $" + s.Key + " is not defined.");
                            else if (!rule.Subfields[s.Key] && s.Count() > 1) faults.Add("Field " + g.Key + ": subfield $" + s.Key + " is not repeatable but occurs " + s.Count() + " times.");
                        }
                    }
                }
                Note(sb, Id(r, n), faults);
            }
            iError = 0;
            return Report(sb);
        }

        // The structure faults of one binary record.
        static List<string> Check(byte[] b)
        {
            List<string> faults = new List<string>();
            // Read as Latin-1 and padded to 24, so even a short record yields the length and base
            // address columns.
            string l = Marc.Latin1.GetString(b, 0, Math.Min(24, b.Length)).PadRight(24);
            int bas = 0, len;
            if (!int.TryParse(l.Substring(0, 5), out len) || len != b.Length) faults.Add("Leader record length (" + l.Substring(0, 5) + ") does not match the record's length (" + b.Length + ").");
            // The base address must be at least 25 (leader plus the directory's 0x1E), fit the
            // record, follow a 0x1E byte and leave whole 12-byte entries. Otherwise the directory
            // cannot be walked, so this fault is returned at once.
            if (!int.TryParse(l.Substring(12, 5), out bas) || bas < 25 || bas > b.Length || b[bas - 1] != 0x1E || (bas - 25) % 12 != 0)
                return Add(faults, "Leader base address (" + l.Substring(12, 5) + ") does not point past the directory.");
            if (b[b.Length - 1] != 0x1D) faults.Add("Record terminator is missing.");
            // Each entry is a tag, a 4-digit length and a 5-digit start; with base 49 the loop
            // reads entries at 24 and 36 and stops before the terminator at 48.
            for (int p = 24; p + 12 < bas; p += 12)
            {
                string e = Marc.Latin1.GetString(b, p, 12);
                int flen, start;
                // One fault per entry, tested in order: range past the record end, then a missing
                // 0x1E as the field's last byte, then, for data fields, no 0x1F as the third byte.
                if (!int.TryParse(e.Substring(3, 4), out flen) || !int.TryParse(e.Substring(7), out start) || bas + start + flen > b.Length)
                    faults.Add("Directory entry " + e + " is out of range.");
                else if (flen == 0 || b[bas + start + flen - 1] != 0x1E)
                    faults.Add("Field " + e.Substring(0, 3) + " has no field terminator.");
                else if (!Marc.IsControl(e.Substring(0, 3)) && (flen < 4 || b[bas + start + 2] != 0x1F))
                    faults.Add("Field " + e.Substring(0, 3) + " does not have two indicators before its first subfield.");
            }
            return faults;
        }

        /// <summary>
        /// Appends and hands back the same list so a fault can be added and returned in one
        /// statement.
        /// </summary>
        static List<string> Add(List<string> l, string s)
        {
            l.Add(s);
            return l;
        }

        public string[] CheckFile(string sFile, bool bClean)
        {
            StringBuilder sb = new StringBuilder();
            string sErrors = sFile + "_errors_rev.mrc", sCleaned = sFile + "_clean_rev.mrc";
            // File.Create replaces earlier outputs; without bClean both streams are null and
            // nothing is written.
            using (FileStream err = bClean ? File.Create(sErrors) : null, ok = bClean ? File.Create(sCleaned) : null)
            {
                int n = 0;
                foreach (byte[] b in Marc.Chunks(sFile))
                {
                    List<string> faults = Check(b);
                    n++;
                    Note(sb, "Record #" + n + ":", faults);
                    // Each record's original bytes go to exactly one of the two files.
                    if (bClean) (faults.Count > 0 ? err : ok).Write(b, 0, b.Length);
                }
            }
            string sReport = Report(sb);
            return bClean ? new string[] { sReport, sErrors, sCleaned } : new string[] { sReport };
        }

        public string ValidateMnemonic(string sFile, bool bClean)
        {
            StringBuilder sb = new StringBuilder(), ok = new StringBuilder(), bad = new StringBuilder();
            int n = 0;
            foreach (List<string> rec in Marc.Records(sFile))
            {
                List<string> faults = new List<string>();
                n++;
                // "=LDR  " plus 24 characters is 30.
                if (!rec[0].StartsWith("=LDR  ") || rec[0].Length != 30) faults.Add("The record does not start with a 24-character leader: " + rec[0]);
                foreach (string line in rec.Skip(1))
                {
                    // Expected layout is "=", a tag, two spaces at 4-5, and for data fields two
                    // indicators then '$' at index 8, as in "=245  10$aTitle".
                    if (line.Length < 6 || line[0] != '=' || line.Substring(4, 2) != "  ") faults.Add("Line is not =TAG followed by two spaces: " + line);
                    else if (!Marc.IsControl(line.Substring(1, 3)) && (line.Length < 9 || line[8] != '$')) faults.Add("Data field lacks two indicators and a subfield: " + line);
                }
                Note(sb, "Record #" + n + ":", faults);
                (faults.Count > 0 ? bad : ok).AppendLine(string.Join(Environment.NewLine, rec)).AppendLine();
            }
            // Records keep input order in both files, each followed by a blank line.
            if (bClean)
            {
                File.WriteAllText(sFile + "_clean_rev.mrk", ok.ToString());
                File.WriteAllText(sFile + "_errors_rev.mrk", bad.ToString());
            }
            return Report(sb);
        }
    }
}
