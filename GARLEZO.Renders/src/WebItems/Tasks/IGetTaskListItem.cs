namespace GARLEZO.Renders.WebItems.Tasks
{
    using GARLEZO.Basic.Services.WebApis;
    using System.Collections.Generic;

    /// <summary>
    /// Paged task list query; results come through Complated, Errored or Exception after Start.
    /// </summary>
    public interface IGetTaskListItem : IPageListItem
    {
        event System.EventHandler<ApiEventArgs<DataTablesResult<List<RenderTaskModel>>>> Complated;

        event System.EventHandler<ApiEventArgs<DataTablesResult<List<RenderTaskModel>>>> Errored;

        event System.EventHandler<ApiExceptionArgs> Exception;

        void Start();
    }
}
