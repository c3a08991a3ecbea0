/*
 * Converts MARC records between binary, mnemonic text, MARCXML and JSON, and splits, joins and
 * batch-converts files. Most conversions go through Pump. A reader yields Rec objects from the
 * source, Marc.Convert converts each one, and a writer receives every record and then null so it
 * can close what it opened. A factory such as ToXml builds that writer once over the destination
 * stream. XSLT variants run XslCompiledTransform before or after this pipeline through temporary
 * files. Results come back as counts, with an error code in an out parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mengine60
{
    public class mengine60
    {
        public enum BATCH_FUNCTIONS { break_marc, make_marc, marc2xml, xml2marc }
        /// <summary>
        /// Namespace of the MARC21 slim schema, used for every element that ToXml writes.
        /// </summary>
        const string NS = "http://www.loc.gov/MARC21/slim";

        public bool IsCOM { get; set; }
        /// <summary>
        /// When set, Pump notes malformed records and goes on instead of stopping with error 2.
        /// </summary>
        public bool PanicDump { get; set; }
        /// <summary>
        /// Pump only appends to this, one line per malformed record.
        /// </summary>
        public string COMOutput { get; set; } = "";
        public Encoding UserDefined_Encoding { get; set; }

        // Reads the records of sSource, converts them to iType and hands each to put, which writes to the open
        // output (null at the end); returns the number written. Errors: 1 source, 2 malformed, 3 XML/XSLT/JSON, 4 destination.
        int Pump(string sSource, string sDest, out int iError, int iType, Func<string, IEnumerable<Rec>> read,
                 Func<Stream, Action<Rec>> open, bool bText = false)
        {
            iError = 0;
            // A missing source returns before the destination is created, so no output file is
            // made.
            if (!File.Exists(sSource)) { iError = 1; return 0; }
            Stream s;
            // FileMode.Create truncates an existing destination.
            try { s = new FileStream(sDest, FileMode.Create); }
            catch { iError = 4; return 0; }
            int n = 0, i = 0;
            try
            {
                // The factory runs once, so a writer such as ToXml can write its opening element
                // before any record.
                Action<Rec> put = open(s);
                foreach (Rec r in read(sSource))
                {
                    // i counts every record read, malformed ones included, and gives the 1-based
                    // number used in notes; n counts only written records. For example, good,
                    // good, bad, good, good notes record 3 and returns 4.
                    i++;
                    if (r.Fault != null)
                    {
                        COMOutput += "Record " + i + " is malformed: " + r.Fault + Marc.NL;
                        // Without PanicDump the loop stops with error 2, but records already
                        // written stay and put(null) still finishes the output.
                        if (!PanicDump) { iError = 2; break; }
                        // Only text output, as requested by ReadMarc, gets the note written
                        // inline.
                        if (bText)
                        {
                            byte[] b = Encoding.UTF8.GetBytes("** Record " + i + " is malformed: " + r.Fault + " **" + Marc.NL + Marc.NL);
                            s.Write(b, 0, b.Length);
                        }
                        continue;
                    }
                    Marc.Convert(r, iType, UserDefined_Encoding);
                    put(r);
                    n++;
                }
                // Null tells the writer the input is done: ToXml closes its document here, and the
                // JSON writer writes its whole array.
                put(null);
            }
            catch (Exception e)
            {
                // XML, XSLT, JSON and cast failures map to 3, and anything else maps to 1. n is
                // still returned, and any partial output stays in sDest.
                iError = e is XmlException || e is XsltException || e is JsonException || e is InvalidCastException ? 3 : 1;
            }
            finally { s.Close(); }
            return n;
        }

        /// <summary>
        /// Binary output writes each record as it arrives and ignores the null end marker.
        /// </summary>
        static Func<Stream, Action<Rec>> ToMarc = s => r => { if (r == null) return; byte[] b = Marc.Build(r); s.Write(b, 0, b.Length); };
        /// <summary>
        /// Each record is written as UTF-8 mnemonic text as it arrives; the end marker is ignored.
        /// </summary>
        static Func<Stream, Action<Rec>> ToMnemonic = s => r => { if (r == null) return; byte[] b = Encoding.UTF8.GetBytes(Marc.ToMnemonic(r)); s.Write(b, 0, b.Length); };

        public int ReadMarc(ref string sSource, ref string sDest, out int iError, int iType = 1)
        {
            // bText is true here, so notes on malformed records go into the .mrk output.
            return Pump(sSource, sDest, out iError, iType, Marc.Binary, ToMnemonic, true);
        }

        public int ReadMnemonic(ref string sSource, ref string sDest, out int iError, int iType = 1)
        {
            return Pump(sSource, sDest, out iError, iType, Marc.Mnemonic, ToMarc);
        }

        public int Split_MARCFile(ref string sSource, ref string sFolder, int iRecords)
        {
            Directory.CreateDirectory(sFolder);
            // Each file gets up to iRecords whole records in order and is named msplit plus an
            // eight-digit index.
            List<byte[]> recs = Marc.Chunks(sSource);
            int iFile = 0;
            for (int i = 0; i < recs.Count; i += iRecords, iFile++)
                using (FileStream fs = new FileStream(Path.Combine(sFolder, "msplit" + iFile.ToString("00000000") + ".mrc"), FileMode.Create))
                    for (int j = i; j < i + iRecords && j < recs.Count; j++)
                        fs.Write(recs[j], 0, recs[j].Length);
            // Returns the last file's zero-based index: 2 records at 1 per file give files 0 and
            // 1, and a result of 1.
            return iFile - 1;
        }

        public void Join_MARCFile(ref string sSources, ref string sDest)
        {
            // Sources are separated by |, each is trimmed, and their records are concatenated in
            // the given order.
            using (FileStream fs = new FileStream(sDest, FileMode.Create))
                foreach (string s in sSources.Split('|'))
                    foreach (byte[] b in Marc.Chunks(s.Trim()))
                        fs.Write(b, 0, b.Length);
        }

        public int BatchProcess(ref string sFolder, ref string sTypes, BATCH_FUNCTIONS f, out int iError, bool b)
        {
            string x = "";
            return BatchProcess(ref sFolder, ref sTypes, ref x, f, out iError, b);
        }

        public int BatchProcess(ref string sFolder, ref string sTypes, ref string sXslt, BATCH_FUNCTIONS f, out int iError, bool b)
        {
            iError = 0;
            if (!Directory.Exists(sFolder)) { iError = 1; return 0; }
            string sOut = Path.Combine(sFolder, "processed_files");
            Directory.CreateDirectory(sOut);
            int n = 0, e = 0;
            // Directory.GetFiles lists only top-level files, so outputs in processed_files are not
            // taken as inputs on a later run.
            foreach (string s in Directory.GetFiles(sFolder))
            {
                // An empty type list takes every file; otherwise sTypes holds ;-separated suffixes
                // matched case-insensitively, such as ".mrc;.MRK".
                bool bTake = sTypes.Trim() == "";
                foreach (string t in sTypes.Split(';'))
                    bTake |= t != "" && s.ToLower().EndsWith(t.ToLower());
                if (!bTake) continue;
                // The output keeps the source's name and takes .mrk, .xml or .mrc by function.
                string src = s, dest = Path.Combine(sOut, Path.GetFileNameWithoutExtension(s) +
                    (f == BATCH_FUNCTIONS.break_marc ? ".mrk" : f == BATCH_FUNCTIONS.marc2xml ? ".xml" : ".mrc"));
                if (f == BATCH_FUNCTIONS.break_marc) ReadMarc(ref src, ref dest, out e);
                else if (f == BATCH_FUNCTIONS.make_marc) ReadMnemonic(ref src, ref dest, out e);
                else if (f == BATCH_FUNCTIONS.marc2xml) ReadMARCXML(ref src, ref dest, true, out e);
                else ReadMARCXMLtoMARC(ref src, ref dest, ref sXslt, false, out e, 1);
                // n counts files finished without error, and iError holds the code of the last
                // file that failed.
                if (e == 0) n++; else iError = e;
            }
            return n;
        }

        /// <summary>
        /// The XmlWriter is created once per output, writes no BOM and opens marc:collection. On
        /// null, WriteEndDocument closes the collection before the flush.
        /// </summary>
        static Func<Stream, Action<Rec>> ToXml = s =>
        {
            XmlWriter w = XmlWriter.Create(s, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) });
            w.WriteStartElement("marc", "collection", NS);
            return r =>
            {
                if (r == null) { w.WriteEndDocument(); w.Flush(); return; }
                w.WriteStartElement("marc", "record", NS);
                w.WriteElementString("marc", "leader", NS, r.Leader);
                foreach (string[] f in r.Fields)
                {
                    bool c = Marc.IsControl(f[0]);
                    w.WriteStartElement("marc", c ? "controlfield" : "datafield", NS);
                    w.WriteAttributeString("tag", f[0]);
                    if (c) w.WriteString(f[1]);
                    else
                    {
                        // Data is two indicators followed by subfields that each start with \x1F,
                        // and PadRight(2) guarantees the indicators. For example, "10\x1FaTitle"
                        // gives ind1 1, ind2 0 and subfield a "Title"; an empty segment gets code
                        // space.
                        string[] sf = f[1].PadRight(2).Split('\x1F');
                        w.WriteAttributeString("ind1", sf[0].Substring(0, 1));
                        w.WriteAttributeString("ind2", sf[0].Substring(1, 1));
                        for (int i = 1; i < sf.Length; i++)
                        {
                            w.WriteStartElement("marc", "subfield", NS);
                            w.WriteAttributeString("code", sf[i].Length > 0 ? sf[i].Substring(0, 1) : " ");
                            w.WriteString(sf[i].Length > 0 ? sf[i].Substring(1) : "");
                            w.WriteEndElement();
                        }
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            };
        };

        /// <summary>
        /// The reader is lazy, so the file is loaded when Pump starts enumerating inside its try,
        /// and a parse error there becomes code 3.
        /// </summary>
        static IEnumerable<Rec> FromXml(string sFile)
        {
            // With XmlResolver null, Load does not fetch external DTDs or entities.
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(sFile);
            // Takes elements named record at any depth and in any namespace.
            foreach (XmlElement x in doc.SelectNodes("//*[local-name()='record']"))
            {
                Rec r = new Rec { Leader = "" };
                foreach (XmlElement e in x.ChildNodes.OfType<XmlElement>())
                {
                    // The leader is padded to 24 characters, and leader/09 is set to a, marking
                    // Unicode.
                    if (e.LocalName == "leader") r.Leader = e.InnerText.PadRight(24).Substring(0, 9) + "a" + e.InnerText.PadRight(24).Substring(10, 14);
                    else if (e.LocalName == "controlfield") r.Fields.Add(new string[] { e.GetAttribute("tag"), e.InnerText });
                    else if (e.LocalName == "datafield")
                    {
                        // A missing indicator attribute becomes a space.
                        string d = (e.GetAttribute("ind1") + " ").Substring(0, 1) + (e.GetAttribute("ind2") + " ").Substring(0, 1);
                        foreach (XmlElement sf in e.ChildNodes.OfType<XmlElement>())
                            d += "\x1F" + sf.GetAttribute("code") + sf.InnerText;
                        r.Fields.Add(new string[] { e.GetAttribute("tag"), d });
                    }
                }
                // A record without a leader element gets this default leader.
                if (r.Leader == "") r.Leader = "00000nam a2200000 a 4500";
                yield return r;
            }
        }

        // Applies an XSLT to a file; the result goes to a new temporary file, whose path is returned.
        static string Transform(string sSource, string sXslt, string sDest = null)
        {
            XslCompiledTransform x = new XslCompiledTransform();
            x.Load(sXslt);
            // Without sDest the result goes to a temporary file, which the caller must delete.
            sDest = sDest ?? Path.GetTempFileName();
            x.Transform(sSource, sDest);
            return sDest;
        }

        int Xslt(ref string sSource, string sXslt, out int iError)
        {
            iError = 0;
            // Without a stylesheet, sSource is left unchanged and 0 is returned. Otherwise sSource
            // becomes the temporary result path, and the return value equals iError.
            if (string.IsNullOrEmpty(sXslt)) return 0;
            if (!File.Exists(sSource)) { iError = 1; return 0; }
            try { sSource = Transform(sSource, sXslt); }
            catch { iError = 3; }
            return iError;
        }

        public int ReadMARCXML(ref string sSource, ref string sDest, bool b, out int iError)
        {
            return Pump(sSource, sDest, out iError, 2, Marc.Binary, ToXml);
        }

        public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, ref string sMXslt, bool b, out int iError, int iType)
        {
            string src = sSource;
            // Any nonzero result from Xslt stops before Pump. The caller's sSource is never
            // replaced, because a copy is passed.
            if (Xslt(ref src, sMXslt, out iError) > 0) return 0;
            return Pump(src, sDest, out iError, iType, FromXml, ToMarc);
        }

        public int ReadMARCtoXML(ref string sSource, ref string sDest, ref string sXslt, bool b, out int iError)
        {
            if (string.IsNullOrEmpty(sXslt)) return ReadMARCXML(ref sSource, ref sDest, b, out iError);
            // MARCXML is first written to a temporary file, then transformed into sDest, and the
            // temporary file is deleted. The count comes from the first step.
            string sTemp = Path.GetTempFileName();
            int n = ReadMARCXML(ref sSource, ref sTemp, b, out iError);
            if (iError == 0)
                try { Transform(sTemp, sXslt, sDest); }
                catch { iError = 3; }
            File.Delete(sTemp);
            return n;
        }

        public int ReadXMLtoMARC(ref string sSource, ref string sDest, ref string sXslt, ref string sMXslt, bool b, out int iError, int iType)
        {
            string src = sSource;
            // Works in two stages: sXslt turns arbitrary XML into MARCXML, then ReadMARCXMLtoMARC
            // applies sMXslt if one is given and builds MARC.
            if (Xslt(ref src, sXslt, out iError) > 0) return 0;
            return ReadMARCXMLtoMARC(ref src, ref sDest, ref sMXslt, b, out iError, iType);
        }

        public int ReadXMLtoXML(ref string sSource, ref string sDest, ref string sXslt, out int iError)
        {
            iError = 0;
            if (!File.Exists(sSource)) { iError = 1; return 0; }
            try { Transform(sSource, sXslt, sDest); }
            catch { iError = 3; return 0; }
            // Returns 1 for a successful transform, not a record count.
            return 1;
        }

        public int ReadMARCtoJSON(ref string sSource, ref string sDest, out int iError)
        {
            // The whole array stays in memory and is written once, as UTF-8 without BOM, when null
            // arrives.
            JArray a = new JArray();
            return Pump(sSource, sDest, out iError, 2, Marc.Binary, s => r =>
            {
                if (r == null) { byte[] b = new UTF8Encoding(false).GetBytes(a.ToString()); s.Write(b, 0, b.Length); return; }
                JArray fields = new JArray();
                foreach (string[] f in r.Fields)
                {
                    if (Marc.IsControl(f[0])) { fields.Add(new JObject { [f[0]] = f[1] }); continue; }
                    string[] sf = f[1].PadRight(2).Split('\x1F');
                    JArray subs = new JArray();
                    for (int i = 1; i < sf.Length; i++)
                        subs.Add(new JObject { [sf[i].Length > 0 ? sf[i].Substring(0, 1) : " "] = sf[i].Length > 0 ? sf[i].Substring(1) : "" });
                    // Each record looks like {leader, fields:[{"001":"ocm1"}, {"245":{ind1, ind2,
                    // subfields:[{"a":"Title"}]}}]}.
                    fields.Add(new JObject { [f[0]] = new JObject { ["ind1"] = sf[0].Substring(0, 1), ["ind2"] = sf[0].Substring(1, 1), ["subfields"] = subs } });
                }
                a.Add(new JObject { ["leader"] = r.Leader, ["fields"] = fields });
            });
        }

        static IEnumerable<Rec> FromJson(string sFile)
        {
            JToken t = JToken.Parse(File.ReadAllText(sFile, Encoding.UTF8));
            // Accepts either an array of records or a single record object.
            foreach (JObject o in t is JArray ? (JArray)t : new JArray(t))
            {
                string l = ((string)o["leader"] ?? "").PadRight(24);
                // Leader/09 is set to a, as in FromXml.
                Rec r = new Rec { Leader = l.Substring(0, 9) + "a" + l.Substring(10, 14) };
                foreach (JObject f in o["fields"] ?? new JArray())
                    foreach (JProperty p in f.Properties())
                    {
                        // A string value marks a control field whatever its tag. Otherwise a
                        // missing indicator becomes a space, and subfields are appended in order.
                        if (p.Value.Type == JTokenType.String) { r.Fields.Add(new string[] { p.Name, (string)p.Value }); continue; }
                        string d = ((string)p.Value["ind1"] ?? " ").PadRight(1).Substring(0, 1) + ((string)p.Value["ind2"] ?? " ").PadRight(1).Substring(0, 1);
                        foreach (JObject sf in p.Value["subfields"] ?? new JArray())
                            foreach (JProperty q in sf.Properties())
                                d += "\x1F" + q.Name + (string)q.Value;
                        r.Fields.Add(new string[] { p.Name, d });
                    }
                yield return r;
            }
        }

        public int ReadJSONtoMARC(ref string sSource, ref string sDest, out int iError)
        {
            return Pump(sSource, sDest, out iError, 1, FromJson, ToMarc);
        }
    }
}
