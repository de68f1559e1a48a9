using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Sends several calls at once and reports them together when all have ended.
    /// </summary>
    public class ApiGroupTemplate<TItem, TResult> where TItem : ApiBasicItem<TResult> where TResult : IApiResultBasic
    {
        private readonly List<TItem> items;

        public event EventHandler<ApiGroupResultModel<TItem, TResult>> Complated;

        public ApiGroupTemplate(IEnumerable<TItem> items)
        {
            this.items = items.ToList();
        }

        public async void Start()
        {
            var results = await Task.WhenAll(items.Select(RunItem));
            Complated?.Invoke(this, new ApiGroupResultModel<TItem, TResult>(results.ToList()));
        }

        private static Task<ApiGroupItemResult<TItem, TResult>> RunItem(TItem item)
        {
            var itemResult = new ApiGroupItemResult<TItem, TResult>(item);
            EventHandler<ApiEventArgs<TResult>> keep = (s, e) => itemResult.Result = e;
            item.Complated += keep;
            item.Errored += keep;
            item.Exception += (s, e) => { };
            return item.StartAsync().ContinueWith(t => itemResult);
        }
    }

    /// <summary>
    /// Outcome of a group: each call with its reply, and whether all, none or some succeeded.
    /// </summary>
    public class ApiGroupResultModel<TItem, TResult> : EventArgs where TResult : IApiResultBasic
    {
        public List<ApiGroupItemResult<TItem, TResult>> Results { get; private set; }

        public ApiGroupStatus Status { get; private set; }

        public ApiGroupResultModel(List<ApiGroupItemResult<TItem, TResult>> results)
        {
            Results = results;
            var success = results.Count(m => m.Result != null && m.Result.ResultData != null && m.Result.ResultData.IsSuccess());
            Status = success == results.Count ? ApiGroupStatus.AllSuccess : success == 0 ? ApiGroupStatus.AllError : ApiGroupStatus.Both;
        }
    }

    /// <summary>
    /// One call of a group and its reply; Result is null when the call failed without a reply.
    /// </summary>
    public class ApiGroupItemResult<TItem, TResult> where TResult : IApiResultBasic
    {
        public TItem ApiItem { get; private set; }

        public ApiEventArgs<TResult> Result { get; internal set; }

        public ApiGroupItemResult(TItem item)
        {
            ApiItem = item;
        }
    }
}
