/*
 * Scores how well each snippet of a search result matches its query, filling per-snippet counters
 * for titles and for snippet text. Each public method starts one task per snippet and stores that
 * task's score on the snippet in a continuation. It also sets the matching flag on the result to
 * 1, then waits for all tasks and returns this so calls can be chained. Scores come from a count
 * of places where the stemmed query words sit at consecutive positions, and from two 0/1 checks
 * for whether all or any query stems occur in the text. RussianStemmer stems both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DomainModel;
using Iveonik.Stemmers;

namespace Services
{
    public class Search
    {
        public event EventHandler TitleCalculate;
        public event EventHandler SnippedCalculate;

        /// <summary>
        /// Writes the consecutive-run count for each title into WordTitleCount. An empty Snippeds
        /// list gives an empty task array, so the method returns at once.
        /// </summary>
        public Search WordTitleCount(SearchEngineResult result)
        {
            var tasks = new Task[result.Snippeds.Count];
            var index = 0;
            foreach (var snippet in result.Snippeds)
            {
                // The array holds the continuation tasks, so WaitAll below returns only after
                // every snippet's value and the result flag have been written.
                tasks[index] = Task.Factory.StartNew(() => WordCountStimmer(snippet.Title, result.SearchString))
                    .ContinueWith(
                        c =>
                            {
                                snippet.WordTitleCount = c.Result;
                                result.WordTitleCount = 1;
                            });
                index++;
            }
            Task.WaitAll(tasks);
            return this;
        }

        /// <summary>
        /// Writes 1 into each snippet's WordTitleCountN when at least one query stem occurs in its
        /// title, otherwise 0.
        /// </summary>
        public Search WordTitleCountN(SearchEngineResult result)
        {
            var tasks = new Task[result.Snippeds.Count];
            var index = 0;
            foreach (var snippet in result.Snippeds)
            {
                tasks[index] = Task.Factory.StartNew(() => NotAllWordExists(snippet.Title, result.SearchString))
                    .ContinueWith(
                        c =>
                        {
                            snippet.WordTitleCountN = c.Result;
                            result.WordTitleCountN = 1;
                        });
                index++;
            }
            Task.WaitAll(tasks);
            return this;
        }

        /// <summary>
        /// Writes 1 into each snippet's WordTitleCountAll when every query stem occurs in its
        /// title, otherwise 0.
        /// </summary>
        public Search WordTitleCountAll(SearchEngineResult result)
        {
            var tasks = new Task[result.Snippeds.Count];
            var index = 0;
            foreach (var snippet in result.Snippeds)
            {
                tasks[index] = Task.Factory.StartNew(() => AllWordExists(snippet.Title, result.SearchString))
                    .ContinueWith(
                        c =>
                        {
                            snippet.WordTitleCountAll = c.Result;
                            result.WordTitleCountAll = 1;
                        });
                index++;
            }
            Task.WaitAll(tasks);
            return this;
        }

        /// <summary>
        /// Works like WordTitleCount but reads the snippet's Text, writing WordTextCount and the
        /// result's WordSnippedCount flag.
        /// </summary>
        public Search WordSnippedCount(SearchEngineResult result)
        {
            var tasks = new Task[result.Snippeds.Count];
            var index = 0;
            foreach (var snippet in result.Snippeds)
            {
                tasks[index] = Task.Factory.StartNew(() => WordCountStimmer(snippet.Text, result.SearchString))
                    .ContinueWith(
                        c =>
                            {
                                snippet.WordTextCount = c.Result;
                                result.WordSnippedCount = 1;
                            });
                index++;
            }
            Task.WaitAll(tasks);
            return this;
        }
        /// <summary>
        /// Runs the any-stem check on the snippet's Text and writes the outcome to WordTextCountN.
        /// </summary>
        public Search WordSnippedCountN(SearchEngineResult result)
        {
            var tasks = new Task[result.Snippeds.Count];
            var index = 0;
            foreach (var snippet in result.Snippeds)
            {
                tasks[index] = Task.Factory.StartNew(() => NotAllWordExists(snippet.Text, result.SearchString))
                    .ContinueWith(
                        c =>
                        {
                            snippet.WordTextCountN = c.Result;
                            result.WordSnippedCountN = 1;
                        });
                index++;
            }
            Task.WaitAll(tasks);
            return this;
        }

        /// <summary>
        /// Builds a regex in which each query word is followed by optional word characters and
        /// whitespace, drops the final \s, and counts non-overlapping matches.
        /// IgnorePatternWhitespace ignores the spaces used to join the parts, so the words must be
        /// separated by exactly one whitespace character.
        /// </summary>
        private int WordCount(string val, string search)
        {
            val = string.Join(" ", val.ToLower().Split(' ').SkipWhile(c => string.IsNullOrWhiteSpace(c)).ToList());
            search = string.Join(" ", search.ToLower().Split(' ').SkipWhile(c => string.IsNullOrWhiteSpace(c)).ToList());
            var pattern = search.ToLower().Split(' ').SkipWhile(c => string.IsNullOrWhiteSpace(c)).Select(c => c + @"\w*\s");
            var str = string.Join(" ", pattern);
            str = str.Substring(0, str.LastIndexOf(@"\s"));
            var r = new Regex(str, (RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace));
            var k = r.Matches(val);
            return k.Count;
        }

        /// <summary>
        /// Both strings are lowercased, non-word characters become spaces, runs of spaces collapse,
        /// and the ends are trimmed before splitting and stemming.
        /// </summary>
        private int WordCountStimmer(string val, string search)
        {
            var stemmer = new RussianStemmer();

            var str = Regex.Replace(Regex.Replace(val.ToLower(), @"\W", " "), @"\s+", " ").TrimStart(new char[] { ' ' });
            var str1 = str.TrimEnd(new char[] { ' ' });

            var arr = str1.Split(' ');

            var resultWords = arr.SkipWhile(c => string.IsNullOrEmpty(c)).Select(c => new TData { Text=stemmer.Stem(c), Id = 0 }).ToList();
            // Id records each stemmed word's position in the text, which the adjacency test below
            // relies on.
            for (var i = 0; i <= resultWords.Count - 1; i++)
            {
                resultWords[i].Id = i;
            }

            var foundWords = new List<TData>();
            var str2 = Regex.Replace(Regex.Replace(search.ToLower(), @"\W", " "), @"\s+", " ").TrimStart(new char[] { ' ' });
            var str3 = str2.TrimEnd(new char[] { ' ' });

            var arr1 = str3.Split(' ');
            var searchWords = arr1.SkipWhile(c => string.IsNullOrEmpty(c)).Select(c => stemmer.Stem(c)).ToList();

            int result = 0;

            // count is the gap between the first and last positions of a run as long as the query.
            // A one-word query gives 0, so every occurrence counts.
            var count = searchWords.Count - 1;

            foreach (var word in searchWords)
            {
                // A text word is collected once for each query word it equals, so a repeated query
                // word adds its positions twice.
                foundWords.AddRange(resultWords.Where(c => c.Text == word));
            }
            foundWords = foundWords.OrderBy(c => c.Id).ToList();
            // Sorted positions are examined in windows of count+1 entries, and a window counts
            // when its ends are exactly count apart. For example, with two query words (count 1)
            // and found positions 0, 2 and 3, only the pair 2,3 qualifies, giving 1.
            for (var i = 0; i <= foundWords.Count - 1; i++)
            {
                if ((i + count) <= foundWords.Count - 1)
                {
                    if (foundWords[i + count].Id - foundWords[i].Id == count)
                    {
                        result++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns 1 when every stemmed query word occurs as a substring of the lowercased,
        /// unstemmed text, so a stem also matches inside a longer word. An empty query list leaves
        /// result true and gives 1.
        /// </summary>
        private int AllWordExists(string val, string search)
        {
            var stemmer = new RussianStemmer();
            // Splitting on spaces and rejoining removes only leading blank entries, and the text
            // itself is not stemmed.
            val = string.Join(" ", val.ToLower().Split(' ').SkipWhile(c => string.IsNullOrWhiteSpace(c)));

            var searchArr = search.ToLower().Split(' ').SkipWhile(c => string.IsNullOrWhiteSpace(c)).Select(c => stemmer.Stem(c)).ToList();

            var result = true;
            searchArr.ForEach(c => result &= val.IndexOf(c) >= 0);
            if (!result)
            {
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// Returns 1 when at least one stemmed query word occurs as a substring of the lowercased
        /// text. Blank query entries are removed wherever they appear, and an empty query gives 0.
        /// </summary>
        private int NotAllWordExists(string val, string search)
        {
            var stemmer = new RussianStemmer();
            val = string.Join(" ", val.ToLower().Split(' ').SkipWhile(c => string.IsNullOrWhiteSpace(c)));
            var searchArr = search.ToLower().Split(' ').Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => stemmer.Stem(c)).ToList();

            var result = false;
            searchArr.ForEach(c => result |= val.IndexOf(c) >= 0);
            if (!result)
            {
                return 0;
            }
            return 1;
        }
    }

    /// <summary>
    /// Pairs a stemmed word with its position in the text, so WordCountStimmer can test whether
    /// matched words are adjacent.
    /// </summary>
    public class TData
    {
        public int Id { get; set; }
        public string Text { get; set; }
    }
}
