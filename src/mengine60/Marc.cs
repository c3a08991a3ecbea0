/*
 * Reads binary MARC files into Rec objects, converts their text between MARC-8 and UTF-8, writes
 * them back as binary, and turns them into and out of mnemonic text. For binary input, Chunks
 * splits the file at each 0x1D and Parse reads the leader and directory into fields. Convert then
 * rewrites field data and leader/09 in place, and Build recomputes the directory, the lengths and
 * the base address from the fields. ToMnemonic and FromMnemonic carry records to and from text
 * through Escape and Unescape, which share the Marc8 name tables. A rejected record comes back
 * with Fault set, not as an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Helpers;

namespace mengine60
{
    // One MARC record: the leader and its fields as {tag, data}. Data fields hold their indicators and 0x1F
    // subfield codes. A MARC-8 record holds one char a byte; a UTF-8 record (leader/09 'a') holds Unicode.
    internal class Rec
    {
        internal string Leader;
        internal List<string[]> Fields = new List<string[]>();
        /// <summary>
        /// Null unless Parse or FromMnemonic rejected the record; any fields read before the fault
        /// stay in Fields.
        /// </summary>
        internal string Fault;
        /// <summary>
        /// The length guard makes a short leader read as MARC-8 instead of throwing.
        /// </summary>
        internal bool Utf8 { get { return Leader.Length > 9 && Leader[9] == 'a'; } }
    }

    internal static class Marc
    {
        /// <summary>
        /// Code page 28591 maps each byte 0–255 to the char of the same value and back, so MARC-8
        /// bytes survive a trip through string unchanged.
        /// </summary>
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        internal static readonly string NL = Environment.NewLine;

        /// <summary>
        /// A tag must start with "00" and also pass IsNumeric, so a tag such as "00A" is handled as
        /// a data field.
        /// </summary>
        internal static bool IsControl(string tag)
        {
            return tag.StartsWith("00") && helpers.IsNumeric(tag, "");
        }

        // The records of a binary file, each with its 0x1D, leading line breaks dropped.
        internal static List<byte[]> Chunks(string sFile)
        {
            List<byte[]> list = new List<byte[]>();
            byte[] b = File.ReadAllBytes(sFile);
            int start = 0;
            // The loop runs one past the end so any bytes after the last 0x1D still form a final
            // record.
            for (int i = 0; i <= b.Length; i++)
            {
                if (i < b.Length && b[i] != 0x1D) continue;
                while (start < i && b[start] <= 0x20) start++;
                // The end includes the 0x1D, clamped at the array end. Example: "\nABC" + 0x1D
                // gives i=4, start moves to 1, end is 5, and the record is "ABC" + 0x1D.
                int end = Math.Min(i + 1, b.Length);
                if (end > start)
                {
                    byte[] r = new byte[end - start];
                    Array.Copy(b, start, r, 0, r.Length);
                    list.Add(r);
                }
                start = i + 1;
            }
            return list;
        }

        /// <summary>
        /// Lazy, but the first iteration reads the whole file through Chunks.
        /// </summary>
        internal static IEnumerable<Rec> Binary(string sFile)
        {
            foreach (byte[] b in Chunks(sFile))
                yield return Parse(b);
        }

        internal static Rec Parse(byte[] b)
        {
            Rec r = new Rec { Leader = Latin1.GetString(b, 0, Math.Min(24, b.Length)) };
            // Checking b.Length first keeps the Substring calls from throwing on a leader shorter
            // than 24 chars.
            if (b.Length < 24 || !helpers.IsNumeric(r.Leader.Substring(0, 5), "") || !helpers.IsNumeric(r.Leader.Substring(12, 5), ""))
                return Bad(r, "leader length or base address is not numeric");
            int bas = int.Parse(r.Leader.Substring(12, 5));
            // 25 is the smallest base address: 24 leader bytes plus the directory terminator, with
            // an empty directory.
            if (bas < 25 || bas > b.Length)
                return Bad(r, "base address points outside the record");
            Encoding enc = r.Utf8 ? Encoding.UTF8 : Latin1;
            // Directory entries are 12 bytes (3 tag, 4 length, 5 start). Stopping at p + 12 < bas
            // leaves out the terminator before the base. Example: bas 49 reads entries at 24 and
            // 36.
            for (int p = 24; p + 12 < bas; p += 12)
            {
                string e = Latin1.GetString(b, p, 12);
                if (!helpers.IsNumeric(e.Substring(3), ""))
                    return Bad(r, "directory entry " + e + " is not numeric");
                // Field start offsets are relative to the base address, not to the start of the
                // record.
                int len = int.Parse(e.Substring(3, 4)), start = bas + int.Parse(e.Substring(7));
                if (start + len > b.Length)
                    return Bad(r, "directory entry " + e + " points outside the record");
                // The stored length counts the 0x1E field terminator; it is dropped when present.
                if (len > 0 && b[start + len - 1] == 0x1E) len--;
                r.Fields.Add(new string[] { e.Substring(0, 3), enc.GetString(b, start, len) });
            }
            return r;
        }

        static Rec Bad(Rec r, string sFault)
        {
            r.Fault = sFault;
            return r;
        }

        internal static byte[] Build(Rec r)
        {
            Encoding enc = r.Utf8 ? Encoding.UTF8 : Latin1;
            StringBuilder dir = new StringBuilder();
            MemoryStream data = new MemoryStream();
            foreach (string[] f in r.Fields)
            {
                // Lengths are counted after encoding, so a multi-byte UTF-8 char adds more than
                // one to the field length.
                byte[] fb = enc.GetBytes(f[1] + "\x1E");
                // Each entry is a tag forced to 3 chars, a 4-digit byte length and a 5-digit
                // offset from the start of the data area.
                dir.Append(f[0].PadRight(3).Substring(0, 3) + fb.Length.ToString("0000") + data.Length.ToString("00000"));
                data.Write(fb, 0, fb.Length);
            }
            // The leader's 24 bytes, the directory, and its 0x1E terminator. Example: two fields
            // give a 24-char directory, so bas is 49.
            int bas = 25 + dir.Length;
            string l = r.Leader.PadRight(24);
            // Rewrites leader positions 0–4 (record length, including the final 0x1D) and 12–16
            // (base address), keeping all other positions.
            l = (bas + data.Length + 1).ToString("00000") + l.Substring(5, 7) + bas.ToString("00000") + l.Substring(17, 7);
            MemoryStream ms = new MemoryStream();
            byte[] head = Latin1.GetBytes(l + dir + "\x1E");
            ms.Write(head, 0, head.Length);
            data.WriteTo(ms);
            ms.WriteByte(0x1D);
            return ms.ToArray();
        }

        /// <summary>
        /// iType 2 or 4 converts a MARC-8 record to UTF-8; 3 or 5 converts a UTF-8 record to
        /// MARC-8. Any other case leaves the record untouched. When userDefined is given, it
        /// decodes the raw bytes in place of MARC-8.
        /// </summary>
        internal static void Convert(Rec r, int iType, Encoding userDefined)
        {
            if ((iType == 2 || iType == 4) && !r.Utf8)
            {
                foreach (string[] f in r.Fields)
                    f[1] = userDefined != null ? userDefined.GetString(Latin1.GetBytes(f[1])) : Marc8.ToUnicode(f[1]);
                // Setting leader/09 to 'a' makes Build and Escape treat the converted fields as
                // UTF-8.
                r.Leader = r.Leader.Substring(0, 9) + "a" + r.Leader.Substring(10);
            }
            else if ((iType == 3 || iType == 5) && r.Utf8)
            {
                foreach (string[] f in r.Fields)
                    f[1] = Marc8.FromUnicode(f[1]);
                // FromUnicode yields only chars below 0x100, so Build's Latin1 encoding keeps them
                // one byte each.
                r.Leader = r.Leader.Substring(0, 9) + " " + r.Leader.Substring(10);
            }
        }

        // MarcBreaker: the record as mnemonic text, one line a field, a blank line after it.
        internal static string ToMnemonic(Rec r)
        {
            StringBuilder sb = new StringBuilder("=LDR  " + r.Leader.Replace(' ', '\\') + NL);
            foreach (string[] f in r.Fields)
            {
                string d = f[1];
                if (IsControl(f[0]))
                    d = Escape(d, r.Utf8).Replace("\\", "{bsol}").Replace(' ', '\\');
                else if (d.Length >= 2)
                    d = d.Substring(0, 2).Replace(' ', '\\') + Escape(d.Substring(2), r.Utf8).Replace('\x1F', '$');
                sb.Append("=" + f[0] + "  " + d + NL);
            }
            return sb.Append(NL).ToString();
        }

        static string Escape(string s, bool bUtf8)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '$') sb.Append("{dollar}");
                else if (c == '{') sb.Append("{lcub}");
                else if (c == '}') sb.Append("{rcub}");
                else if (c == 0x1F || (c >= 0x20 && (c < 0x7F || bUtf8))) sb.Append(c);
                else sb.Append("{" + (!bUtf8 && Marc8.Name.ContainsKey(c) ? Marc8.Name[c] : ((int)c).ToString("X2")) + "}");
            }
            return sb.ToString();
        }

        static string Unescape(string s, bool bUtf8)
        {
            // Looks up the four fixed escapes first, then table names, then exactly two hex
            // digits. In a UTF-8 record a table name yields its Unicode char, not the MARC-8 byte.
            // Unknown braces stay as written.
            return Regex.Replace(s, "\\{([A-Za-z0-9]+)\\}", m =>
            {
                string n = m.Groups[1].Value;
                if (n == "dollar") return "$";
                if (n == "lcub") return "{";
                if (n == "rcub") return "}";
                if (n == "bsol") return "\\";
                if (Marc8.Byte.ContainsKey(n)) return (bUtf8 ? Marc8.Unicode(Marc8.Byte[n]) : Marc8.Byte[n]).ToString();
                if (n.Length == 2 && Uri.IsHexDigit(n[0]) && Uri.IsHexDigit(n[1])) return ((char)System.Convert.ToInt32(n, 16)).ToString();
                return m.Value;
            });
        }

        // The records of a .mrk file, each as its lines: the lines between blank lines.
        internal static List<List<string>> Records(string sPath)
        {
            // Starts with one list so lines before the first blank line have a home; runs of blank
            // lines leave empty lists, which the Where drops.
            List<List<string>> recs = new List<List<string>> { new List<string>() };
            foreach (string line in File.ReadAllLines(sPath, Encoding.UTF8))
                if (line.Trim().Length == 0) recs.Add(new List<string>());
                else recs[recs.Count - 1].Add(line);
            return recs.Where(r => r.Count > 0).ToList();
        }

        // The records of a mnemonic file, each as its lines: a record starts with =LDR and ends at a blank line.
        internal static List<List<string>> MnemonicLines(string sFile)
        {
            List<List<string>> list = new List<List<string>>();
            List<string> cur = null;
            foreach (string line in File.ReadAllLines(sFile, Encoding.UTF8))
            {
                // While cur is null, lines are discarded, so text before the first =LDR or after a
                // record's blank line is skipped. Each list starts with its =LDR line.
                if (line.StartsWith("=LDR"))
                    list.Add(cur = new List<string>());
                else if (line.Trim().Length == 0)
                    cur = null;
                if (cur != null)
                    cur.Add(line);
            }
            return list;
        }

        internal static IEnumerable<Rec> Mnemonic(string sFile)
        {
            foreach (List<string> lines in MnemonicLines(sFile))
                yield return FromMnemonic(lines);
        }

        // MarcMaker: undoes the mnemonic escapes of one record.
        internal static Rec FromMnemonic(List<string> lines)
        {
            // "=LDR  " is 6 chars; the rest is the leader, with backslashes turned back into
            // blanks.
            Rec r = new Rec { Leader = lines[0].Length > 6 ? lines[0].Substring(6).Replace('\\', ' ') : "" };
            if (r.Leader.Length != 24)
                return Bad(r, "the leader is not 24 characters");
            for (int i = 1; i < lines.Count; i++)
            {
                string line = lines[i];
                // Lines that do not start with "=" or are shorter than 4 chars are skipped.
                if (!line.StartsWith("=") || line.Length < 4) continue;
                // The tag is chars 1–3; the data starts after the two spaces at column 6.
                string tag = line.Substring(1, 3), d = line.Length > 6 ? line.Substring(6) : "";
                if (IsControl(tag))
                    d = Unescape(d.Replace('\\', ' '), r.Utf8);
                else if (d.Length >= 2)
                    d = d.Substring(0, 2).Replace('\\', ' ') + Unescape(d.Substring(2).Replace('$', '\x1F'), r.Utf8);
                r.Fields.Add(new string[] { tag, d });
            }
            return r;
        }
    }
}
