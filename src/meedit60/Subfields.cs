/*
 * Global edits over the subfields and data of .mrk fields. Most edits hand a per-field function to
 * Fields, which applies it to every field of one tag and counts the changes. Subs splits data
 * after the two indicators into code-plus-text pieces, Wanted selects pieces by code, and Join
 * puts indicators and pieces back together. Edits that need the whole record, such as moving
 * subfields or building a field from a pattern, use Each and Insert instead. Edit_Subfield and
 * Advanced_Edit pass their output through Cases so lcase(), ucase() and titlecase() in a
 * replacement take effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace meedit60
{
    // The subfield edits: each subfield of a .mrk data field is its code followed by its data, as in "aThe title".
    public partial class meedit60
    {
        static List<string> Subs(string sData)
        {
            // Text before the first '$' after the indicators is dropped, so "10$aTitle$bSub" gives
            // "aTitle" and "bSub"; data of two characters or fewer has none.
            return sData.Length > 2 ? sData.Substring(2).Split('$').Skip(1).Where(s => s.Length > 0).ToList() : new List<string>();
        }

        static string Join(string sData, IEnumerable<string> subs)
        {
            // Keeps the first two characters as indicators, so data must have at least two.
            return sData.Substring(0, 2) + string.Concat(subs.Select(s => "$" + s));
        }

        static bool Wanted(string sCodes, string sSub)
        {
            // "$" and "**" are stripped, so "$a$b" means codes a and b, while an empty or "**"
            // list selects every subfield.
            sCodes = sCodes.Replace("$", "").Replace("**", "");
            return sCodes.Trim() == "" || (sSub.Length > 0 && sCodes.IndexOf(sSub[0]) > -1);
        }

        // Applies lcase(...), ucase(...) and titlecase(...) to their balanced argument, innermost first.
        static string Cases(string s)
        {
            Match m;
            // RightToLeft finds the last function name, which is the innermost when nested; each
            // pass removes one call, so the loop ends. "ucase(ab lcase(CD))" becomes "ucase(ab
            // cd)" and then "AB CD".
            while ((m = Regex.Match(s, "(lcase|ucase|titlecase)\\(", RegexOptions.RightToLeft)).Success)
            {
                int start = m.Index + m.Length, depth = 1, end = start;
                for (; end < s.Length && depth > 0; end++)
                    depth += s[end] == '(' ? 1 : s[end] == ')' ? -1 : 0;
                // With no balancing ')' the argument runs to the last ')' or is empty if that lies
                // earlier, so "lcase(AB" becomes "AB".
                if (depth > 0) end = Math.Max(s.LastIndexOf(')') + 1, start);
                string arg = s.Substring(start, Math.Max(end - 1 - start, 0));
                arg = m.Groups[1].Value == "lcase" ? arg.ToLower() : m.Groups[1].Value == "ucase" ? arg.ToUpper() : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(arg.ToLower());
                s = s.Substring(0, m.Index) + arg + s.Substring(Math.Min(end, s.Length));
            }
            return s;
        }

        // Edits every field of the tag through edit(line data) and counts the fields it changed.
        static string Fields(string sPath, string sTag, Func<string, string> edit, ref int iCount)
        {
            int n = 0;
            string sOut = Each(sPath, rec =>
            {
                for (int j = 0; j < rec.Count; j++)
                {
                    if (!Is(rec[j], sTag)) continue;
                    string d = Data(rec[j]), e = edit(d);
                    // Unchanged data is not counted, so iCount is the number of fields edited
                    // across all records.
                    if (e == d) continue;
                    n++;
                    // A null result marks the field for deletion; other results keep the "=TAG  "
                    // prefix, padded to six, before the new data. Marked lines are removed after
                    // the loop so indices stay valid during it.
                    rec[j] = e == null ? null : rec[j].Substring(0, Math.Min(6, rec[j].Length)).PadRight(6) + e;
                }
                rec.RemoveAll(l => l == null);
            });
            iCount = n;
            return sOut;
        }

        // args: "=tag", subfield codes, find (a regular expression), replace; p[1]: TextCompare.
        public string Edit_Subfield(ref string sPath, ref string[] args, ref int[] p, ref int iCount)
        {
            string[] a = args;
            Regex rx = new Regex(a[2], p[1] == (int)TextCompare.NocaseSensitive ? RegexOptions.IgnoreCase : RegexOptions.None);
            // The pattern sees each selected subfield with its code letter first, as in "aThe
            // title"; indicators and unselected subfields pass unchanged.
            return Fields(sPath, a[0], d => d.Length < 2 ? d : Join(d, Subs(d).Select(s => Wanted(a[1], s) ? Cases(rx.Replace(s, a[3])) : s)), ref iCount);
        }

        // args: "=tag", position ("6", "7-10", empty: whole), find, replace (empty find: the position becomes replace).
        public string Edit_ControlField(ref string sPath, ref string[] args, ref int iCount)
        {
            string[] a = args;
            return Fields(sPath, a[0], d =>
            {
                int start, len;
                // Positions are zero-based; a range past the end leaves the field unchanged.
                if (!Position(a[1], d, out start, out len)) return d;
                string seg = d.Substring(start, len);
                // An empty find puts the text in place of the segment as given: "000101s2000" with
                // "7-10" and "1999" gives "000101s1999".
                return d.Substring(0, start) + (a[2] == "" ? a[3] : Regex.Replace(seg, a[2], a[3])) + d.Substring(start + len);
            }, ref iCount);
        }

        // A regular expression over the whole field text after "=tag  ".
        public string Advanced_Edit(ref string sPath, ref string[] args, ref int[] p, ref int iCount)
        {
            string[] a = args;
            Regex rx = new Regex(a[2], p[1] == (int)TextCompare.NocaseSensitive ? RegexOptions.IgnoreCase : RegexOptions.None);
            // The indicators are part of the text the pattern runs over.
            return Fields(sPath, a[0], d => Cases(rx.Replace(d, a[3])), ref iCount);
        }

        // args: "=tag", subfield codes, text; p[1]: at most that many a field (0 = all). Removes the subfields (containing text).
        public string Remove_Subfield(ref string sPath, ref string[] args, ref int[] p, ref int iCount)
        {
            return RemoveSubfields(sPath, args, p[1], true, ref iCount);
        }

        // As Remove_Subfield, but removes only the text from those subfields.
        public string Remove_Subfield_Text(ref string sPath, ref string[] args, ref int[] p, ref int iCount)
        {
            return RemoveSubfields(sPath, args, p[1], false, ref iCount);
        }

        static string RemoveSubfields(string sPath, string[] a, int iMax, bool bWhole, ref int iCount)
        {
            int n = 0;
            string text = a[2] ?? "";
            string sOut = Fields(sPath, a[0], d =>
            {
                int k = 0;
                List<string> subs = Subs(d).Select(s =>
                {
                    // A subfield stays if its code is not selected, it lacks the text (empty text
                    // is in every subfield), the per-field limit is reached, or text-only removal
                    // has no text. With "http", limit 1 and two $u links, only the first goes.
                    if (!Wanted(a[1], s) || !s.Substring(1).Contains(text) || (iMax > 0 && k >= iMax) || (!bWhole && text == "")) return s;
                    k++;
                    return bWhole ? null : s[0] + s.Substring(1).Replace(text, "");
                }).Where(s => s != null).ToList();
                n += k;
                // A field left with no subfields is deleted.
                return k == 0 ? d : subs.Count == 0 ? null : Join(d, subs);
            }, ref iCount);
            // Counts subfields removed or edited, replacing the field count Fields set.
            iCount = n;
            return sOut;
        }

        // a: tag, subfields (** all), new tag, new subfield (empty: keep codes), copy; b: ind1, ind2, condition subfield,
        // condition regex, fuzzy; c: max fields, max subfields (0 = all), match case, reverse.
        public string Swap_Fields(ref string sPath, ref string[] a, ref string[] b, ref int[] c, ref int iCount)
        {
            string[] x = a, y = b;
            int[] z = c;
            int n = 0;
            // Takes the first character of each indicator, blank when empty, and writes blanks as
            // '\': "" and "4" give "\4".
            string ind = (y[0] + " ").Substring(0, 1) + (y[1] + " ").Substring(0, 1);
            string sOut = Each(sPath, rec =>
            {
                int fields = 0;
                // Copied because fields are inserted and removed while the loop runs.
                foreach (string l in rec.Where(l => Is(l, x[0])).ToList())
                {
                    string d = Data(l);
                    List<string> subs = Subs(d);
                    if (y[2] != "")
                    {
                        bool hit = subs.Any(s => s[0].ToString() == y[2] && (y[4] == "True"
                            ? s.Substring(1).IndexOf(y[3], z[2] == 1 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) > -1
                            : Regex.IsMatch(s.Substring(1), y[3], z[2] == 1 ? RegexOptions.None : RegexOptions.IgnoreCase)));
                        // Without reverse, only fields with a matching condition subfield go on;
                        // with c[3] = 1, only fields without one go on. Fuzzy "True" is a
                        // substring test, otherwise a regex; c[2] = 1 makes either case-sensitive.
                        if (hit == (z[3] == 1)) continue;
                    }
                    List<string> moved = subs.Where(s => Wanted(x[1], s)).ToList();
                    // c[1] keeps only that many of the selected subfields, from the front.
                    if (z[1] > 0) moved = moved.Take(z[1]).ToList();
                    if (moved.Count == 0 || (z[0] > 0 && fields >= z[0])) continue;
                    fields++;
                    n++;
                    // Inserted in tag order; a new code replaces each moved code, so $a and $b
                    // with "x" both become $x.
                    Insert(rec, "=" + x[2] + "  " + ind.Replace(' ', '\\') + string.Concat(moved.Select(s => "$" + (x[3] != "" ? x[3] + s.Substring(1) : s))));
                    // Copy mode leaves the source field whole.
                    if (x[4] == "1") continue;
                    moved.ForEach(s => subs.Remove(s));
                    // Looked up again since the insertion may have shifted it; the field is
                    // deleted when nothing is left.
                    int i = rec.IndexOf(l);
                    if (subs.Count == 0) rec.RemoveAt(i);
                    else rec[i] = l.Substring(0, 6) + Join(d, subs);
                }
            });
            iCount = n;
            return sOut;
        }

        // pattern: a field line with {TAG}, {TAG$codes} and .lower()/.upper()/.trim() after them, filled from the record.
        public string BuildNewField(string sPath, Hashtable h, ref int iCount)
        {
            string pattern = (string)h["pattern"];
            int n = 0;
            string sOut = Each(sPath, rec =>
            {
                string line = pattern;
                bool missing = false;
                foreach (string p in (ArrayList)h["proxyParams"])
                {
                    // A placeholder is a 3-character tag, optional "$codes" and optional
                    // ".name()": "245$ab.upper()" gives tag 245, codes ab, upper.
                    Match m = Regex.Match(p, "^(.{3})(?:\\$([^.]*))?(?:\\.([a-z]*)\\(\\))?$");
                    // Only the first field of the tag is read; control fields and LDR give all
                    // their data, and data fields give the selected subfields joined by spaces.
                    string f = rec.FirstOrDefault(l => Is(l, m.Groups[1].Value)), v = "";
                    if (f != null)
                        v = IsControl(m.Groups[1].Value) ? Data(f) : string.Join(" ", Subs(Data(f)).Where(s => Wanted(m.Groups[2].Value, s)).Select(s => s.Substring(1)));
                    // Any empty value marks the record, which is then skipped unless AlwayAdd is
                    // 1.
                    missing |= v == "";
                    string fn = m.Groups[3].Value;
                    v = fn == "lower" ? v.ToLower() : fn == "upper" ? v.ToUpper() : fn == "trim" ? v.Trim() : v;
                    // With isEscaped 1, values are URL-escaped before replacing "{placeholder}".
                    line = line.Replace("{" + p + "}", (int)h["isEscaped"] == 1 ? Uri.EscapeDataString(v) : v);
                }
                // ifNotPresent skips records that already have the built line's tag;
                // ReplaceIfFound deletes those fields before inserting.
                if ((missing && (int)h["AlwayAdd"] != 1) || ((int)h["ifNotPresent"] == 1 && Has(rec, Tag(line)))) return;
                if ((int)h["ReplaceIfFound"] == 1) rec.RemoveAll(l => Is(l, Tag(line)));
                Insert(rec, line);
                n++;
            });
            iCount = n;
            return sOut;
        }

        // spec: TAG:w:e:n:s; those subfields' hdddmmss coordinates become signed decimal degrees.
        public string ConvertToDecimalDegrees(string sPath, string sSpec, ref int iCount)
        {
            // s[0] is the tag; the remaining items are the subfield codes to convert.
            string[] s = sSpec.Split(':');
            int n = 0;
            string sOut = Fields(sPath, s[0], d => d.Length < 2 ? d : Join(d, Subs(d).Select(sub =>
            {
                // Needs code, hemisphere letter, 3-digit degrees, 2-digit minutes and 2-digit
                // seconds with optional fraction; other subfields are left alone.
                Match m = Regex.Match(sub, "^(.)([NSEWnsew])(\\d{3})(\\d{2})(\\d{2}(?:\\.\\d+)?)$");
                if (!s.Skip(1).Contains(sub.Substring(0, 1)) || !m.Success) return sub;
                n++;
                // "dW0793000" gives 79 + 30/60 + 0/3600 = 79.5; W or S negates it, so the subfield
                // becomes "d-79.5", rounded to 6 places with '.' as the decimal point.
                double v = int.Parse(m.Groups[3].Value) + int.Parse(m.Groups[4].Value) / 60.0 + double.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture) / 3600;
                return m.Groups[1].Value + Math.Round("WSws".Contains(m.Groups[2].Value) ? -v : v, 6).ToString(CultureInfo.InvariantCulture);
            })), ref iCount);
            // Counts converted subfields, replacing the field count.
            iCount = n;
            return sOut;
        }
    }
}
