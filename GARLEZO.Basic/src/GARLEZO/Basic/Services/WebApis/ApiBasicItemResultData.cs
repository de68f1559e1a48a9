namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// A call with query parameters only, whose reply carries data of type T.
    /// </summary>
    public class ApiBasicItemResultData<T> : ApiBasicItem<ApiResultBasic<T>>
    {
    }
}
