/*
 * Adds linked-data URIs to fields of a .mrk file. BuildLinks reads an XML profile mapping
 * collection labels to lookup URIs. For each field that the boolean switches in h call for, it
 * builds a heading from the field's subfields and asks the matching service through Lookup.
 * Returned URIs are appended as $0 subfields, and a work URI can be added as a 024. Records are
 * edited in memory, UpdateStatus fires after each one, and all records are saved to sDest at the
 * end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;

namespace meedit60
{
    // Linked data: adds $0 authority URIs (and a 024 work URI) from the label services a profile names.
    public partial class meedit60
    {
        /// <summary>
        /// On only for a boxed true; a missing key or a string such as "true" is off.
        /// </summary>
        static bool On(Hashtable h, string sKey)
        {
            return h[sKey] is bool && (bool)h[sKey];
        }

        // GET <uri><escaped heading>: a redirect's Location, or an X-Uri header, is the authority URI; else "".
        static string Lookup(string sUri, string sHeading, string sQuery = "")
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(sUri + Uri.EscapeDataString(sHeading) + sQuery);
                // Redirects are not followed because the redirect target is the URI wanted; any
                // WebException, such as an error status or the 20-second timeout, yields "".
                req.AllowAutoRedirect = false;
                req.Timeout = 20000;
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                    return res.Headers["X-Uri"] ?? ((int)res.StatusCode / 100 == 3 ? res.Headers["Location"] ?? "" : "");
            }
            catch (WebException)
            {
                return "";
            }
        }

        static string Clean(string s)
        {
            // "Smith, John, 1950-." becomes "Smith, John, 1950-"; only trailing punctuation is
            // removed.
            return s.Trim().TrimEnd(' ', '.', ',', ':', ';', '/');
        }

        public string BuildLinks(string sSource, string sDest, Hashtable h)
        {
            if (!(h["RULESFILE"] is string)) return "";
            // A null resolver keeps DTDs and external entities named in the profile from being
            // fetched.
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load((string)h["RULESFILE"]);
            Dictionary<string, string> uris = new Dictionary<string, string>();
            // Labels are stored lower-cased, and a later collection with the same label replaces
            // an earlier one.
            foreach (XmlNode c in doc.SelectNodes("/marcedit_linked_data_profile/collections/collection"))
                foreach (XmlNode l in c.SelectNodes("label"))
                    uris[l.InnerText.Trim().ToLower()] = c.SelectSingleNode("uri").InnerText.Trim();
            string limit = ((h["LIMITCOLLECTION"] as string) ?? "").ToLower(), index = (h["VIAFINDEX"] as string) ?? "";
            // Looks up only when no collection limit is set or it equals the label, the label is
            // in the profile, and the heading is not empty.
            Func<string, string, string, string> find = (label, heading, query) =>
                (limit == "" || limit == label) && uris.ContainsKey(label) && heading != "" ? Lookup(uris[label], heading, query) : "";
            List<List<string>> recs = mengine60.Marc.Records(sSource);
            foreach (List<string> rec in recs)
            {
                for (int j = 0; j < rec.Count; j++)
                {
                    string tag = Tag(rec[j]), d = Data(rec[j]);
                    if (d.Length < 2 || !rec[j].StartsWith("=")) continue;
                    List<string> subs = Subs(d);
                    // Joins selected subfields' data in field order and cleans it: "$aSmith,
                    // John,$d1950-." with "abcdq" gives "Smith, John, 1950-".
                    Func<string, string> text = codes => Clean(string.Join(" ", subs.Where(s => s.Length > 0 && codes.IndexOf(s[0]) > -1).Select(s => s.Substring(1))));
                    List<string> links = new List<string>();
                    // Name headings: tags 100, 101, 110 and 111 for lcnaf, and the same endings in
                    // 1xx or 7xx for viaf.
                    if (On(h, "LCID") && Regex.IsMatch(tag, "^1[01][01]$")) links.Add(find("lcnaf", text("abcdq"), ""));
                    if (On(h, "VIAF") && Regex.IsMatch(tag, "^[17][01][01]$")) links.Add(find("viaf", text("abcdq"), index == "" ? "" : "?index=" + Uri.EscapeDataString(index)));
                    if (On(h, "AUTOSUBJECT") && string.CompareOrdinal(tag, "600") >= 0 && string.CompareOrdinal(tag, "655") <= 0)
                    {
                        // The vocabulary comes from the second indicator: 0 gives lcsh, 2 gives
                        // mesh, 7 gives the lower-cased $2, and anything else gives no label, so
                        // no lookup.
                        string src = d[1] == '0' ? "lcsh" : d[1] == '2' ? "mesh" : d[1] == '7' ? text("2").ToLower() : "";
                        // The first $a, then $v, $x, $y and $z in order, joined by "--":
                        // "$aCats$xBehavior." gives "Cats--Behavior".
                        IEnumerable<string> parts = subs.Where(s => s.StartsWith("a")).Take(1).Concat(subs.Where(s => s.Length > 0 && "vxyz".IndexOf(s[0]) > -1));
                        links.Add(find(src, string.Join("--", parts.Select(s => Clean(s.Substring(1)))), ""));
                    }
                    if (On(h, "F3xx") && (tag == "336" || tag == "337" || tag == "338")) links.Add(find(text("2").ToLower(), text("a"), ""));
                    // Each distinct non-empty URI is appended unless the field already has a $0
                    // with exactly that URI.
                    foreach (string uri in links.Where(u => u != "" && !subs.Contains("0" + u)).Distinct())
                        rec[j] += "$0" + uri;
                }
                if (On(h, "OCLCWORKID"))
                {
                    string field = (h["OCLCFIELD"] as string) ?? "001", num = "";
                    // The first field yielding a number wins: in 001 its first digit run,
                    // elsewhere the digits after "$a(OCoLC)" and any prefix, so
                    // "$a(OCoLC)ocm12345" gives 12345.
                    foreach (string l in rec.Where(l => Is(l, field)))
                        num = num != "" ? num : field == "001" ? Regex.Match(Data(l), "\\d+").Value : Regex.Match(Data(l), "\\$a\\(OCoLC\\)\\D*(\\d+)").Groups[1].Value;
                    string uri = num == "" ? "" : find("worldcat", num, "");
                    // Placed in tag order and skipped when a 024 already holds that URI.
                    if (uri != "" && !rec.Any(l => Is(l, "024") && l.Contains("$a" + uri))) Insert(rec, "=024  7\\$a" + uri + "$2uri");
                }
                if (UpdateStatus != null) UpdateStatus(this, EventArgs.Empty);
            }
            return Save(recs, sDest);
        }
    }
}
