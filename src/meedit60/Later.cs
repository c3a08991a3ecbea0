using System;
using System.Collections;

namespace meedit60
{
    public partial class meedit60
    {
        public string BuildLinks(string sSource, string sDest, Hashtable h) { throw new NotImplementedException(); }
    }
}
