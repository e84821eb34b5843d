/*
 * Holds a query, its snippets and the result-level word counts that the Search chain fills in. The
 * list starts empty so callers can Add at once.
 */
using System.Collections.Generic;

namespace DomainModel
{
    public class SearchEngineResult
    {
        public string SearchString { get; set; }
        public List<Snipped> Snippeds { get; set; } = new List<Snipped>();
        public int WordTitleCount { get; set; }
        public int WordTitleCountN { get; set; }
        public int WordTitleCountAll { get; set; }
        public int WordSnippedCount { get; set; }
        public int WordSnippedCountN { get; set; }
    }
}
