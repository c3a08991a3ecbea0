using System;

namespace marcvalidator
{
    public class Validator
    {
        public string CONTROL_FIELDS = "001,010,020,022,035";

        public bool Quick_Dup_Test(string sFile, bool bIsBinary) { throw new NotImplementedException(); }
        public string Validate_Tags(string sRules, string sSource, bool bIsBinary, ref int iError) { throw new NotImplementedException(); }
        public string[] CheckFile(string sFile, bool bClean) { throw new NotImplementedException(); }
        public string ValidateMnemonic(string sFile, bool bClean) { throw new NotImplementedException(); }
    }
}
