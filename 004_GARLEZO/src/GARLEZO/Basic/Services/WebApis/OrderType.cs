using System.Runtime.Serialization;

namespace GARLEZO.Basic.Services.WebApis
{
    public enum OrderType
    {
        /// <summary>
        /// Lower case names, so they serialize directly as sort order text.
        /// </summary>
        desc,
        asc,
        [EnumMember(Value = "asc")]
        ASC = asc,
        [EnumMember(Value = "asc")]
        Asc = asc,
        [EnumMember(Value = "desc")]
        Desc = desc,
        [EnumMember(Value = "desc")]
        Descendant = desc
    }
}
