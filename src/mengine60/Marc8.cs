/*
 * Builds four lookup tables from one string when the class is first used and converts field text
 * between MARC-8 and Unicode. MARC-8 text is held one char per byte. ToUnicode moves each
 * diacritic from before its base letter to after it, and FromUnicode decomposes Unicode and moves
 * the marks back in front. Name and Byte also give Marc's Escape and Unescape their mnemonic
 * names.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace mengine60
{
    // MARC-8 Basic and Extended Latin (ANSEL) with LC's MARCMaker mnemonic names.
    internal static class Marc8
    {
        /// <summary>
        /// Comma-separated entries, each a hex byte, a hex Unicode code point and a name, split by
        /// single spaces.
        /// </summary>
        static readonly string Table =
            "1B 001B esc,8D 200D joiner,8E 200C nonjoin,A1 0141 Lstrok,A2 00D8 Ostrok,A3 0110 Dstrok,A4 00DE THORN," +
            "A5 00C6 AElig,A6 0152 OElig,A7 02B9 softsign,A8 00B7 middot,A9 266D flat,AA 00AE reg,AB 00B1 plusmn," +
            "AC 01A0 Ohorn,AD 01AF Uhorn,AE 02BC mlrhring,B0 02BB mllhring,B1 0142 lstrok,B2 00F8 ostrok,B3 0111 dstrok," +
            "B4 00FE thorn,B5 00E6 aelig,B6 0153 oelig,B7 02BA hardsign,B8 0131 inodot,B9 00A3 pound,BA 00F0 eth," +
            "BC 01A1 ohorn,BD 01B0 uhorn,C0 00B0 deg,C1 2113 scriptl,C2 2117 phono,C3 00A9 copy,C4 266F sharp," +
            "C5 00BF iquest,C6 00A1 iexcl,C7 00DF eszett,C8 20AC euro,E0 0309 hooka,E1 0300 grave,E2 0301 acute," +
            "E3 0302 circ,E4 0303 tilde,E5 0304 macr,E6 0306 breve,E7 0307 dot,E8 0308 uml,E9 030C caron,EA 030A ring," +
            "EB FE20 llig,EC FE21 rlig,ED 0315 rcommaa,EE 030B dblac,EF 0310 candra,F0 0327 cedil,F1 0328 ogon," +
            "F2 0323 dotb,F3 0324 dbldotb,F4 0325 ringb,F5 0333 dblunder,F6 0332 under,F7 0326 commab,F8 031C rcedil," +
            "F9 032E breveb,FA FE22 ldbltil,FB FE23 rdbltil,FE 0313 commaa";
        /// <summary>
        /// Byte to mnemonic name; Escape reads it for MARC-8 records.
        /// </summary>
        internal static Dictionary<char, string> Name = new Dictionary<char, string>();
        /// <summary>
        /// Mnemonic name to byte; Unescape reads it.
        /// </summary>
        internal static Dictionary<string, char> Byte = new Dictionary<string, char>();
        static Dictionary<char, char> ToUni = new Dictionary<char, char>();
        static Dictionary<char, char> FromUni = new Dictionary<char, char>();

        static Marc8()
        {
            foreach (string s in Table.Split(','))
            {
                string[] p = s.Split(' ');
                char b = (char)int.Parse(p[0], NumberStyles.HexNumber), u = (char)int.Parse(p[1], NumberStyles.HexNumber);
                // Fills all four tables from each entry; a repeated key keeps the last entry's
                // value.
                Name[b] = p[2]; Byte[p[2]] = b; ToUni[b] = u; FromUni[u] = b;
            }
        }

        /// <summary>
        /// A char with no entry is returned unchanged, so ASCII passes through.
        /// </summary>
        internal static char Unicode(char b)
        {
            char u;
            return ToUni.TryGetValue(b, out u) ? u : b;
        }

        // MARC-8 diacritics stand before their base letter; Unicode combining marks after it.
        internal static string ToUnicode(string s)
        {
            StringBuilder sb = new StringBuilder(), marks = new StringBuilder();
            foreach (char c in s)
            {
                // Only table bytes in 0xE0–0xFE are held as marks. They are written after the next
                // base char, so a mark m followed by base x yields x, then m's Unicode. Marks with
                // no base are appended at the end.
                if (c >= 0xE0 && c <= 0xFE && ToUni.ContainsKey(c))
                    marks.Append(ToUni[c]);
                else
                {
                    sb.Append(c == 0x1B ? c : Unicode(c)).Append(marks);
                    marks.Clear();
                }
            }
            return sb.Append(marks).ToString();
        }

        internal static string FromUnicode(string s)
        {
            // FormD splits precomposed letters into a base and combining marks, so each part can
            // be mapped on its own.
            s = s.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length;)
            {
                int j = i + 1;
                // Nonspacing marks after a base are written before it, giving MARC-8's mark-first
                // order.
                while (j < s.Length && CharUnicodeInfo.GetUnicodeCategory(s[j]) == UnicodeCategory.NonSpacingMark)
                    sb.Append(One(s[j++]));
                sb.Append(One(s[i]));
                i = j;
            }
            return sb.ToString();
        }

        static string One(char c)
        {
            char b;
            // ASCII passes through; other chars without a table byte become a "&#xHHHH;"
            // reference.
            if (c < 0x80) return c.ToString();
            return FromUni.TryGetValue(c, out b) ? b.ToString() : "&#x" + ((int)c).ToString("X4") + ";";
        }
    }
}
