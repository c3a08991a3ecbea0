using System;
using System.Collections;

namespace meedit60
{
    public partial class meedit60
    {
        public class RDAFields
        {
            public bool f336, f337_338, f344, f345, f346, f347, f380, f381, fQualified_Info, f040, f260, dGMD, fGMD, fAbbrev, f264_sign, f502;
        }

        public void AACR2TwoRDA(string sSource, string sDest, RDAFields f, string sAbbrev, string sFields, ref int iCount) { throw new NotImplementedException(); }
        public string BuildLinks(string sSource, string sDest, Hashtable h) { throw new NotImplementedException(); }
    }
}
