using System;
using System.Collections;

namespace meedit60
{
    public delegate void ProcessedRecord(object sender, EventArgs e);

    public partial class meedit60
    {
        public enum TextCompare { CaseSensitive = 0, NocaseSensitive = 1 }

        public class RDAFields
        {
            public bool f336, f337_338, f344, f345, f346, f347, f380, f381, fQualified_Info, f040, f260, dGMD, fGMD, fAbbrev, f264_sign, f502;
        }

        public string MARCEDIT_VERSION { get; set; }
        public event ProcessedRecord UpdateStatus;

        public string fixRegEx(string s) { throw new NotImplementedException(); }
        public string Replace_Special(ref string sPath, ref string sFind, ref string sReplace, int i, ref string sField, int iOptions, ref int iCount) { throw new NotImplementedException(); }
        public string Copy_Fields(ref string sPath, ref string[] args, ref string sCondition, ref int iCount) { throw new NotImplementedException(); }
        public string AddField(ref string sPath, ref string sField, int iMode, string sCondition, ref int iCount) { throw new NotImplementedException(); }
        public string DeleteField(ref string sPath, ref string sTag, ref string sText, int iMode, bool bCheckIndicators, bool bWildcard, ref int iCount) { throw new NotImplementedException(); }
        public string Edit_ControlField(ref string sPath, ref string[] args, ref int iCount) { throw new NotImplementedException(); }
        public string Edit_Subfield(ref string sPath, ref string[] args, ref int[] p, ref int iCount) { throw new NotImplementedException(); }
        public string Advanced_Edit(ref string sPath, ref string[] args, ref int[] p, ref int iCount) { throw new NotImplementedException(); }
        public string Remove_Subfield(ref string sPath, ref string[] args, ref int[] p, ref int iCount) { throw new NotImplementedException(); }
        public string Remove_Subfield_Text(ref string sPath, ref string[] args, ref int[] p, ref int iCount) { throw new NotImplementedException(); }
        public string Edit_Field(ref string sPath, ref string sTag, ref string sFind, ref string sReplace, int iIndicators, ref int iCount) { throw new NotImplementedException(); }
        public void Change_Indicators(ref string sPath, ref string[] args, ref int iCount) { throw new NotImplementedException(); }
        public string Swap_Fields(ref string sPath, ref string[] a, ref string[] b, ref int[] c, ref int iCount) { throw new NotImplementedException(); }
        public string BuildNewField(string sPath, Hashtable h, ref int iCount) { throw new NotImplementedException(); }
        public string ConvertToDecimalDegrees(string sPath, string sSpec, ref int iCount) { throw new NotImplementedException(); }
        public string CleanSmartCharaters(string sPath, Hashtable h, ref bool bChanged, ref int iCount) { throw new NotImplementedException(); }
        public string RemoveBlankLines(ref string sPath, ref int iCount) { throw new NotImplementedException(); }
        public void AACR2TwoRDA(string sSource, string sDest, RDAFields f, string sAbbrev, string sFields, ref int iCount) { throw new NotImplementedException(); }
        public string BuildLinks(string sSource, string sDest, Hashtable h) { throw new NotImplementedException(); }
    }
}
