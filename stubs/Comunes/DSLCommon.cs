// Stand-in for the maker's DSLCommon library: only the member that src/Sql.cs calls.
namespace DSLCommon
{
    public static class Util
    {
        /// <summary>
        /// Makes a field's text safe as an XML attribute value.
        /// </summary>
        public static string ParseString2(string texto)
        {
            return texto.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
    }
}
