using System.Collections.Generic;
using System.Threading.Tasks;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// A search of models by their texts, best matches first; Stop ends a running search.
    /// </summary>
    public interface ITextSearch
    {
        bool IsSearching { get; }

        Task<ICollection<TextSearchResult<TModel>>> DoSearch<TModel>(ICollection<TModel> models, string search) where TModel : ICanSearchModel;

        void Stop();
    }
}
