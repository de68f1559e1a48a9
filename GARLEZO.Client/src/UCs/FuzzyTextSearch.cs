/*
 * Ranks a collection of searchable models against a query string on a background task, using
 * whichever match modes are set as flags in SearchType. Each model's raw texts are tried in turn,
 * and for each text the modes are tried in a fixed order from exact equality down to
 * single-character hits. The first mode that matches scores the model, records how the text splits
 * around the hits, and stops looking at that model. DoSearchIndex does the splitting for every
 * mode except the two equality checks, and its hit count drives the score. Results are sorted by
 * score, highest first, and cut to MaxResultCount; Stop makes a running search return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARLEZO.Client.Views.UCs
{
    public class FuzzyTextSearch : ITextSearch
    {
        /// <summary>
        /// Set to true when DoSearch starts and set to false only by Stop; the search loop reads it
        /// before each model.
        /// </summary>
        public bool IsSearching { get; private set; }

        public int MaxResultCount { get; set; }

        public TextSearchType SearchType { get; set; }

        public FuzzyTextSearch()
        {
            // Defaults: at most 10 results, and only exact case-sensitive equality as the match
            // mode.
            MaxResultCount = 10;
            SearchType = TextSearchType.Equals;
        }

        public void Stop()
        {
            this.IsSearching = false;
        }

        public async Task<ICollection<TextSearchResult<TModel>>> DoSearch<TModel>(ICollection<TModel> models, string search) where TModel : ICanSearchModel
        {
            IsSearching = true;
            return await Task.Run(() =>
            {
                // Query parts are prepared once, before the loop, and only when their mode is set:
                // distinct characters, distinct lower-cased characters, and distinct
                // space-separated words. The lambdas below read them.
                string[] searchSpaceList = null;
                char[] searchCharList = null;
                char[] searchCharListICase = null;
                if (SearchType.HasFlag(TextSearchType.CharHas)) searchCharList = search.Distinct().ToArray();
                if (SearchType.HasFlag(TextSearchType.CharHasIgnoreCase)) searchCharListICase = search.ToLower().Distinct().ToArray();
                if (SearchType.HasFlag(TextSearchType.SpaceWordHasIgnoreCase) || SearchType.HasFlag(TextSearchType.SpaceWordHas))
                    searchSpaceList = search.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();

                var result = new List<TextSearchResult<TModel>>();
                foreach (var model in models)
                {
                    // Checked once per model, so Stop takes effect between models and the caller
                    // gets null rather than partial results.
                    if (!IsSearching)
                        return null;
                    // One result object per model is reused across its raw texts. Degree -1 marks
                    // no match yet, and each DoSearchIndex call clears SplitList before refilling
                    // it.
                    var findResult = new TextSearchResult<TModel>() { Model = model, SplitList = new List<string>(), Degree = -1 };
                    foreach (var rawtext in model.RawTextList)
                    {
                        // Scores fall with each mode below: exact is int.MaxValue, ignore-case
                        // exact is int.MaxValue - 10, and then 100000, 10000, 1000, 1000, 10 and 2
                        // per hit. More hits within a mode rank higher, e.g. two case-sensitive
                        // substring hits give 200000.
                        if (SearchType.HasFlag(TextSearchType.Equals))
                        {
                            if (rawtext == search)
                            {
                                findResult.Degree = int.MaxValue;//完全匹配，为最高级别
                                // Same shape that DoSearchIndex produces: an empty leading piece,
                                // then the matched text.
                                findResult.SplitList = new List<string>() { string.Empty, search };
                                result.Add(findResult);
                                break;
                            }
                        }
                        if (SearchType.HasFlag(TextSearchType.EqualsIgnoreCase))
                        {
                            if (string.Compare(rawtext, search, System.StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                findResult.Degree = int.MaxValue - 10;//完全匹配，IgnoreCase稍差一点
                                findResult.SplitList = new List<string>() { string.Empty, search };
                                result.Add(findResult);
                                break;
                            }
                        }
                        if (SearchType.HasFlag(TextSearchType.Include))
                        {
                            // With an empty search, IndexOf returns start with length 0, which
                            // DoSearchIndex treats as no hit, so this mode finds nothing.
                            int foundTime = DoSearchIndex(findResult.SplitList, rawtext, start =>
                                {
                                    var index = rawtext.IndexOf(search, start);
                                    return new SearchR { SearchIndex = index, Length = search.Length };
                                });
                            if (foundTime > 0)
                            {
                                findResult.Degree = 100000 * foundTime;
                                result.Add(findResult);
                                break;
                            }
                        }
                        if (SearchType.HasFlag(TextSearchType.IncludeIgnoreCase))
                        {
                            int foundTime = DoSearchIndex(findResult.SplitList, rawtext, start =>
                                {
                                    var index = rawtext.IndexOf(search, start, System.StringComparison.OrdinalIgnoreCase);
                                    return new SearchR { SearchIndex = index, Length = search.Length };
                                });
                            if (foundTime > 0)
                            {
                                findResult.Degree = 10000 * foundTime;
                                result.Add(findResult);
                                break;
                            }
                        }
                        if (SearchType.HasFlag(TextSearchType.SpaceWordHas))
                        {
                            // Finds the earliest position at or after start where any query word
                            // occurs; on a tie the word listed first wins, because the check is
                            // strictly less-than. For "red car" with words {"car","red"}, the
                            // first call returns index 0, length 3.
                            int foundTime = DoSearchIndex(findResult.SplitList, rawtext, start =>
                            {
                                int index = int.MaxValue;
                                int length = 0;
                                foreach (var item in searchSpaceList)
                                {
                                    var newIndex = rawtext.IndexOf(item, start, StringComparison.Ordinal);
                                    if (newIndex >= 0 && newIndex < index)
                                    {
                                        index = newIndex;
                                        length = item.Length;
                                    }
                                }
                                if (index == int.MaxValue)
                                    return new SearchR { SearchIndex = -1 };
                                return new SearchR { SearchIndex = index, Length = length };
                            });
                            if (foundTime > 0)
                            {
                                findResult.Degree = 1000 * foundTime;
                                result.Add(findResult);
                                break;
                            }
                        }
                        if (SearchType.HasFlag(TextSearchType.SpaceWordHasIgnoreCase))
                        {
                            int foundTime = DoSearchIndex(findResult.SplitList, rawtext, start =>
                            {
                                int index = int.MaxValue;
                                int length = 0;
                                foreach (var item in searchSpaceList)
                                {
                                    var newIndex = rawtext.IndexOf(item, start, StringComparison.OrdinalIgnoreCase);
                                    if (newIndex >= 0 && newIndex < index)
                                    {
                                        index = newIndex;
                                        length = item.Length;
                                    }
                                }
                                if (index == int.MaxValue)
                                    return new SearchR { SearchIndex = -1 };
                                return new SearchR { SearchIndex = index, Length = length };
                            });
                            if (foundTime > 0)
                            {
                                findResult.Degree = 1000 * foundTime;
                                result.Add(findResult);
                                break;
                            }
                        }

                        if (SearchType.HasFlag(TextSearchType.CharHasIgnoreCase))
                        {
                            // Matching runs on a lower-cased copy, while the pieces are cut from
                            // rawtext, so the split list keeps the text's original case.
                            var rawlower = rawtext.ToLower();
                            // Degree is set straight from the hit count, so a text with no hits
                            // leaves it at 0 and the next mode or text is tried.
                            findResult.Degree = 10 * DoSearchIndex(findResult.SplitList, rawtext, start =>
                                {
                                    var index = rawlower.IndexOfAny(searchCharListICase, start);
                                    return new SearchR { SearchIndex = index, Length = 1 };
                                });
                            if (findResult.Degree > 0)
                            {
                                result.Add(findResult);
                                break;
                            }
                        }
                        if (SearchType.HasFlag(TextSearchType.CharHas))
                        {
                            findResult.Degree = 2 * DoSearchIndex(findResult.SplitList, rawtext, start =>
                                {
                                    var index = rawtext.IndexOfAny(searchCharList, start);
                                    return new SearchR { SearchIndex = index, Length = 1 };
                                });
                            if (findResult.Degree > 0)
                            {
                                result.Add(findResult);
                                break;
                            }
                        }
                    }
                }
                // Descending by Degree; List.Sort is not stable, so models with equal scores may
                // come out in any order.
                result.Sort((l, r) => r.Degree.CompareTo(l.Degree));
                return result.Take(MaxResultCount).ToList();
            });
        }

        /// <summary>
        /// Walks text from position 0, asks search for the next hit at or after start, and fills
        /// list with alternating pieces: the text before a hit, then the hit itself, plus the
        /// unmatched tail when the search stops early. For "abcab" and "ab" it yields ["", "ab",
        /// "c", "ab"] and returns 2; no tail piece is added when the last hit ends the text, and an
        /// empty text adds nothing.
        /// </summary>
        private int DoSearchIndex(ICollection<string> list, string text, Func<int, SearchR> search)
        {
            list.Clear();
            int found = 0;
            for (var start = 0; start < text.Length;)
            {
                var next = search(start);
                // A zero length would never advance start, so it is treated like no hit.
                if (next.SearchIndex == -1 || next.Length == 0)
                {
                    list.Add(text.Substring(start));
                    break;
                }
                else if (next.SearchIndex == 0)
                    list.Add(string.Empty);
                else
                    list.Add(text.Substring(start, next.SearchIndex - start));
                list.Add(text.Substring(next.SearchIndex, next.Length));
                found++;
                // Resuming after the hit means hits never overlap: "aaa" searched for "aa" counts
                // once.
                start = next.SearchIndex + next.Length;
            }
            return found;
        }

        /// <summary>
        /// Hit position and length returned by each search lambda; SearchIndex -1 means no further
        /// hit.
        /// </summary>
        private class SearchR
        {
            public int SearchIndex { get; set; }
            public int Length { get; set; }
        }
    }
}
