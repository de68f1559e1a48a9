namespace GARLEZO.Basic.Services.WebApis
{
    public enum OrderType
    {
        /// <summary>
        /// Lower case names, so they serialize directly as sort order text.
        /// </summary>
        desc,
        asc,
        // Names the screens use for the directions above.
        ASC = asc,
        Asc = asc,
        Desc = desc,
        Descendant = desc
    }
}
