/*
 * Shared record handling and whole-field global edits for mnemonic (.mrk) text. Each loads every
 * record of a file as a list of lines and applies an edit that changes that list in place; Save
 * then writes all records to a new file. Tag, Data, Is and Insert read and place lines of the form
 * "=TAG  data". Edits report their change count through iCount. Change_Indicators writes the new
 * path back into sPath, and the other edits here return it. RemoveBlankLines and
 * CleanSmartCharaters work on raw file text without splitting records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    public delegate void ProcessedRecord(object sender, EventArgs e);

    // The MARC Editor's global edits. Each reads a .mrk file and writes the edited records to a new temporary .mrk file.
    public partial class meedit60
    {
        public enum TextCompare { CaseSensitive = 0, NocaseSensitive = 1 }

        public string MARCEDIT_VERSION { get; set; }
        public event ProcessedRecord UpdateStatus;

        static readonly string NL = Environment.NewLine;

        /// <summary>
        /// Each record's lines are joined and followed by a blank line, written as UTF-8 without a
        /// byte order mark, to a new temp file when no path is given.
        /// </summary>
        static string Save(IEnumerable<List<string>> recs, string sOut = null)
        {
            sOut = sOut ?? Path.GetTempFileName();
            File.WriteAllText(sOut, string.Concat(recs.Select(r => string.Join(NL, r) + NL + NL)), new UTF8Encoding(false));
            return sOut;
        }

        // Runs edit over each record (its lines, changed in place) and saves the result.
        static string Each(string sPath, Action<List<string>> edit)
        {
            // All records are held in memory at once.
            List<List<string>> recs = mengine60.Marc.Records(sPath);
            recs.ForEach(edit);
            return Save(recs);
        }

        /// <summary>
        /// For "=245  10$aTitle", Tag is "245" and Data is "10$aTitle"; lines too short give "".
        /// </summary>
        static string Tag(string line) { return line.Length >= 4 ? line.Substring(1, 3) : ""; }
        static string Data(string line) { return line.Length > 6 ? line.Substring(6) : ""; }
        /// <summary>
        /// Ignores case and a leading '=' on sTag; lines not starting with '=' never match.
        /// </summary>
        static bool Is(string line, string sTag) { return line.StartsWith("=") && string.Equals(Tag(line), sTag.TrimStart('='), StringComparison.OrdinalIgnoreCase); }
        static bool Has(List<string> rec, string sTag) { return rec.Any(l => Is(l, sTag)); }
        /// <summary>
        /// LDR is treated as a control field too.
        /// </summary>
        static bool IsControl(string sTag) { sTag = sTag.TrimStart('='); return sTag.ToUpper() == "LDR" || mengine60.Marc.IsControl(sTag); }

        // Inserts a field line in tag order.
        static void Insert(List<string> rec, string line)
        {
            // Starting at 1 keeps the leader first. The loop walks past every tag sorting at or
            // below the new one, so a 650 into LDR, 001, 245, 650, 700 lands after the 650 and
            // before the 700.
            int i = 1;
            while (i < rec.Count && string.CompareOrdinal(Tag(rec[i]), Tag(line)) <= 0) i++;
            rec.Insert(i, line);
        }

        // A replacement safe for Regex.Replace: a $ that starts no group reference is doubled.
        public string fixRegEx(string s)
        {
            // References like "$1", "${name}" and "$$" are kept and any other $ becomes "$$": "Pay
            // $x $1" becomes "Pay $$x $1".
            return Regex.Replace(s, "\\$(\\d+|\\{\\w+\\}|[+&_`'$])?", m => m.Groups[1].Success ? m.Value : "$$");
        }

        public string Replace_Special(ref string sPath, ref string sFind, ref string sReplace, int i, ref string sField, int iOptions, ref int iCount)
        {
            // Bit 1 of iOptions treats find and replace as regex syntax, otherwise both are
            // literal; bit 2 makes matching case-sensitive. An empty sField searches every line,
            // leader included.
            Regex rx = new Regex((iOptions & 1) == 1 ? sFind : Regex.Escape(sFind), (iOptions & 2) == 2 ? RegexOptions.None : RegexOptions.IgnoreCase);
            string sRep = (iOptions & 1) == 1 ? sReplace : sReplace.Replace("$", "$$"), sTag = sField;
            int n = 0;
            string sOut = Each(sPath, rec =>
            {
                for (int j = 0; j < rec.Count; j++)
                    if (sTag == "" || Is(rec[j], sTag))
                    {
                        // Counted before replacing, so iCount is the number of replacements, not
                        // of fields.
                        n += rx.Matches(rec[j]).Count;
                        rec[j] = rx.Replace(rec[j], sRep);
                    }
            });
            iCount = n;
            return sOut;
        }

        public string AddField(ref string sPath, ref string sField, int iMode, string sCondition, ref int iCount)
        {
            string sLine = sField;
            int n = 0;
            string sOut = Each(sPath, rec =>
            {
                // Mode 1 skips records already holding the tag; a condition must be a
                // case-sensitive substring of the whole record text.
                if ((iMode == 1 && Has(rec, Tag(sLine))) || (sCondition != "" && !string.Join(NL, rec).Contains(sCondition))) return;
                Insert(rec, sLine);
                n++;
            });
            iCount = n;
            return sOut;
        }

        // Indicators as in mnemonic text: a blank is '\'.
        static bool IndMatch(string sData, string sInd, bool bWildcard)
        {
            // Blanks become '\' to match mnemonic data, and '*' matches anything only with
            // bWildcard; data under two characters never matches.
            sInd = sInd.Replace(' ', '\\');
            for (int i = 0; i < 2; i++)
                if (i >= sData.Length || (sInd[i] != sData[i] && !(bWildcard && sInd[i] == '*'))) return false;
            return true;
        }

        public string DeleteField(ref string sPath, ref string sTag, ref string sText, int iMode, bool bCheckIndicators, bool bWildcard, ref int iCount)
        {
            string tag = sTag, text = sText;
            int n = 0;
            // RemoveAll's return adds the number of deleted fields per record.
            string sOut = Each(sPath, rec => n += rec.RemoveAll(l =>
            {
                if (!Is(l, tag)) return false;
                string d = Data(l), t = text;
                if (bCheckIndicators)
                {
                    // Here the text starts with the two indicators, and its rest is matched
                    // against the data after them.
                    if (!IndMatch(d, t.PadRight(2), bWildcard)) return false;
                    t = t.Length > 2 ? t.Substring(2) : "";
                    d = d.Length > 2 ? d.Substring(2) : "";
                }
                // Empty text deletes every field that got this far; mode 1 treats the text as a
                // regex, otherwise as a substring.
                return t == "" || (iMode == 1 ? Regex.IsMatch(d, t) : d.Contains(t));
            }));
            iCount = n;
            return sOut;
        }

        // args: "=tag", text the field must contain, new tag, omit ("true": skip records that hold the new tag), subfield.
        public string Copy_Fields(ref string sPath, ref string[] args, ref string sCondition, ref int iCount)
        {
            string[] a = args;
            string cond = sCondition ?? "";
            int n = 0;
            string sOut = Each(sPath, rec =>
            {
                if ((a[3].ToLower() == "true" && Has(rec, a[2])) || (cond != "" && !string.Join(NL, rec).Contains(cond))) return;
                // Copied because inserts change rec; an empty a[1] selects every field of the tag.
                foreach (string l in rec.Where(l => Is(l, a[0]) && Data(l).Contains(a[1] ?? "")).ToList())
                {
                    string d = Data(l);
                    if (!string.IsNullOrEmpty(a[4]) && !IsControl(a[0]))
                    {
                        // Keeps only subfields with code a[4], in order: "10$aTitle$bRest$aMore"
                        // with "a" gives "10$aTitle$aMore"; a field without one is not copied.
                        string subs = string.Concat(Regex.Matches(d.Substring(2), "\\$" + Regex.Escape(a[4]) + "[^$]*").Cast<Match>().Select(m => m.Value));
                        if (subs == "") continue;
                        d = d.Substring(0, 2) + subs;
                    }
                    Insert(rec, "=" + a[2] + "  " + d);
                    n++;
                }
            });
            iCount = n;
            return sOut;
        }

        // A control field position: "6" or "7-10"; empty is the whole field.
        static bool Position(string sPos, string sData, out int start, out int len)
        {
            start = 0; len = sData.Length;
            if (string.IsNullOrEmpty(sPos)) return true;
            string[] p = sPos.Split('-');
            // "6" gives start 6 and length 1; "7-10" gives start 7 and length 4.
            start = int.Parse(p[0]);
            len = (p.Length > 1 ? int.Parse(p[1]) : start) - start + 1;
            // False when the range runs past the data, and callers then leave the field unchanged.
            return start + len <= sData.Length;
        }

        public string Edit_Field(ref string sPath, ref string sTag, ref string sFind, ref string sReplace, int iIndicators, ref int iCount)
        {
            // sTag may be "tag|position", as in "008|7-10"; the position is used for control
            // fields only.
            string[] t = sTag.Split('|');
            string find = sFind, rep = sReplace;
            return Fields(sPath, t[0], d =>
            {
                int start, len;
                if (IsControl(t[0]))
                    return Position(t.Length > 1 ? t[1] : "", d, out start, out len) ? d.Substring(0, start) + Regex.Replace(d.Substring(start, len), find, rep) + d.Substring(start + len) : d;
                // Unless iIndicators is 1, the two indicator characters are kept out of the regex.
                int k = iIndicators == 1 ? 0 : Math.Min(2, d.Length);
                return d.Substring(0, k) + Regex.Replace(d.Substring(k), find, rep);
            }, ref iCount);
        }

        // args: "=tag", indicators to find ('*' any), -, new indicators ('*' keeps that one).
        public void Change_Indicators(ref string sPath, ref string[] args, ref int iCount)
        {
            string[] a = args;
            // '*' keeps the current indicator and a blank becomes '\'; new indicators "*0" on
            // "14$a" give "10$a".
            string ni = a[3].PadRight(2).Replace(' ', '\\');
            sPath = Fields(sPath, a[0], d => !IndMatch(d, a[1].PadRight(2), true) ? d
                : (ni[0] == '*' ? d[0] : ni[0]).ToString() + (ni[1] == '*' ? d[1] : ni[1]) + d.Substring(2), ref iCount);
        }

        public string RemoveBlankLines(ref string sPath, ref int iCount)
        {
            List<string> lines = new List<string>();
            int n = 0;
            foreach (string line in File.ReadAllLines(sPath, Encoding.UTF8))
            {
                bool bBlank = line.Trim().Length == 0;
                // A field line with blank data is dropped and counted, as is a blank line at the
                // start or after another blank. Whitespace-only lines become empty, so records
                // stay separated by one empty line.
                if ((line.StartsWith("=") && Data(line).Trim().Length == 0) || (bBlank && (lines.Count == 0 || lines[lines.Count - 1] == ""))) n++;
                else lines.Add(bBlank ? "" : line);
            }
            iCount = n;
            string sOut = Path.GetTempFileName();
            File.WriteAllLines(sOut, lines, new UTF8Encoding(false));
            return sOut;
        }

        // h: from -> to; a key that starts with "#regex_" is a regular expression.
        public string CleanSmartCharaters(string sPath, Hashtable h, ref bool bChanged, ref int iCount)
        {
            string s = File.ReadAllText(sPath, Encoding.UTF8);
            int n = 0;
            foreach (DictionaryEntry e in h)
            {
                string k = (string)e.Key;
                // Literal keys are escaped and their '$' doubled so they replace as plain text;
                // "#regex_" keys drop the 7-character prefix and use regex syntax. Pairs run in
                // the Hashtable's own order, each on the previous result.
                Regex rx = new Regex(k.StartsWith("#regex_") ? k.Substring(7) : Regex.Escape(k));
                n += rx.Matches(s).Count;
                s = rx.Replace(s, k.StartsWith("#regex_") ? (string)e.Value : ((string)e.Value).Replace("$", "$$"));
            }
            iCount = n;
            // True when any replacement happened.
            bChanged = n > 0;
            string sOut = Path.GetTempFileName();
            File.WriteAllText(sOut, s, new UTF8Encoding(false));
            return sOut;
        }
    }
}
