namespace GARLEZO.Basic.Services.WebApis
{
    public enum OrderType
    {
        /// <summary>
        /// Lower case names, so they serialize directly as sort order text.
        /// </summary>
        desc,
        asc
    }
}
