namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// A call with query parameters only, whose reply carries no data.
    /// </summary>
    public class ApiBasicItemSimple : ApiBasicItem<ApiResultBasic>
    {
    }
}
