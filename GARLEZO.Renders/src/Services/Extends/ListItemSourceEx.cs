namespace GARLEZO.Renders.Services.Extends
{
    using SolreRa.Shared.Recorder;
    using GARLEZO.Basic.Models.Interfaces;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading.Tasks;

    public static class ListItemSourceEx
    {
        /// <summary>
        /// Builds one view model from a data item and its index in the source list.
        /// </summary>
        public delegate Task<TVM> TItem2TVMBuilderAsync<TVM, TItem>(TItem item, int index) where TItem : IShowIdModel;

        /// <summary>
        /// Returns the ShowId list of items whose build threw. Build is async void, so the list is
        /// still being filled after this returns and only complete once every awaited build has
        /// finished.
        /// </summary>
        public static List<string> BuildItemAsync<TVM, TItem>(this ICollection<TVM> @this, IList<TItem> dataItems, TItem2TVMBuilderAsync<TVM, TItem> buildFunc, TVM exceptionDefaultVM) where TItem : IShowIdModel
        {
            List<string> errors = new List<string>();
            Build(@this, dataItems, buildFunc, errors, exceptionDefaultVM);
            return errors;
        }

        /// <summary>
        /// Every item adds exactly one entry to the target, in source order; a failed build adds
        /// exceptionDefaultVM, so indexes stay aligned with dataItems.
        /// </summary>
        private static async void Build<TVM, TItem>(ICollection<TVM> @this, IList<TItem> dataItems, TItem2TVMBuilderAsync<TVM, TItem> buildFunc, List<string> errors, TVM exceptionDefaultVM) where TItem : IShowIdModel
        {
            // exceps, errors and exitems grow together, so index i in each refers to the same
            // failed item.
            List<string> exceps = new List<string>();
            List<string> exitems = new List<string>();

            for (int i = 0; i < dataItems.Count; i++)
            {
                var item = dataItems[i];
                TVM vm = default(TVM);

                try
                {
                    vm = await buildFunc(item, i);
                }
                catch (Exception ex)
                {
                    exceps.Add(ex.Message);
                    errors.Add(item.ShowId);
                    exitems.Add(JsonConvert.SerializeObject(item));

                    vm = exceptionDefaultVM;
                }

                @this.Add(vm);
            }

            // Logs one tab-separated line per failure: ShowId, exception message and the item as
            // JSON.
            if (errors.Count > 0)
            {
                var sb = new StringBuilder();

                for (int i = 0; i < errors.Count; i++)
                {
                    sb.Append(errors[i]);
                    sb.Append("\t");
                    sb.Append(exceps[i]);
                    sb.Append("\t");
                    sb.Append(exitems[i]);
                    sb.AppendLine();
                }

                Logger.Error.LogFastV("数据出错：", sb.ToString());
            }
        }

        public delegate TVM TItem2TVMBuilder<TVM, TItem>(TItem item, int index) where TItem : IShowIdModel;

        /// <summary>
        /// The sync builder is wrapped in an async lambda, so its exceptions land in the same catch
        /// and each failure still yields the default view model.
        /// </summary>
        public static List<string> BuildItem<TVM, TItem>(this ICollection<TVM> @this, IList<TItem> dataItems, TItem2TVMBuilder<TVM, TItem> buildFunc, TVM exceptionDefaultVM) where TItem : IShowIdModel
        {
            List<string> errors = new List<string>();
            Build(@this, dataItems, async (item, index) => buildFunc(item, index), errors, exceptionDefaultVM);
            return errors;
        }
    }
}
