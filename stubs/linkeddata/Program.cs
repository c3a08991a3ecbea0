// Stand-in for the linked-data web services (id.loc.gov, VIAF, WorldCat label lookups), which cannot be reached here.
// `mono linkeddata.exe <port> <file>` serves http://127.0.0.1:<port>/<label>/<escaped heading>[?index=...] from a
// tab-separated file of `label<TAB>heading<TAB>uri` lines: a known heading gets a 302 whose Location and X-Uri are the
// uri, anything else a 404. It runs until it is stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

class LinkedData
{
    static void Main(string[] args)
    {
        Dictionary<string, string> uris = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(args[1]))
        {
            string[] p = line.Split('\t');
            if (p.Length > 2) uris[p[0] + "/" + p[1]] = p[2];
        }
        HttpListener l = new HttpListener();
        l.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        l.Start();
        Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
        while (true)
        {
            HttpListenerContext c = l.GetContext();
            string uri;
            if (uris.TryGetValue(Uri.UnescapeDataString(c.Request.Url.AbsolutePath.TrimStart('/')), out uri))
            {
                c.Response.StatusCode = 302;
                c.Response.RedirectLocation = uri;
                c.Response.AddHeader("X-Uri", uri);
            }
            else c.Response.StatusCode = 404;
            c.Response.Close();
        }
    }
}
