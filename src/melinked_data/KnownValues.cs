/*
 * Holds one shared string constant whose value is "lc".
 */
namespace melinked_data
{
    public static class KnownValues
    {
        public const string VIAF_INDEX_LC_NACO = "lc";
    }
}
