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

        public string Edit_ControlField(ref string sPath, ref string[] args, ref int iCount) { throw new NotImplementedException(); }
        public string Edit_Subfield(ref string sPath, ref string[] args, ref int[] p, ref int iCount) { throw new NotImplementedException(); }
        public string Advanced_Edit(ref string sPath, ref string[] args, ref int[] p, ref int iCount) { throw new NotImplementedException(); }
        public string Remove_Subfield(ref string sPath, ref string[] args, ref int[] p, ref int iCount) { throw new NotImplementedException(); }
        public string Remove_Subfield_Text(ref string sPath, ref string[] args, ref int[] p, ref int iCount) { throw new NotImplementedException(); }
        public string Swap_Fields(ref string sPath, ref string[] a, ref string[] b, ref int[] c, ref int iCount) { throw new NotImplementedException(); }
        public string BuildNewField(string sPath, Hashtable h, ref int iCount) { throw new NotImplementedException(); }
        public string ConvertToDecimalDegrees(string sPath, string sSpec, ref int iCount) { throw new NotImplementedException(); }
        public void AACR2TwoRDA(string sSource, string sDest, RDAFields f, string sAbbrev, string sFields, ref int iCount) { throw new NotImplementedException(); }
        public string BuildLinks(string sSource, string sDest, Hashtable h) { throw new NotImplementedException(); }
    }
}
