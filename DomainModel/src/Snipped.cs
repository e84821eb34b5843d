/*
 * A title and text from one search hit, plus the word counts that the Search chain stores for that
 * hit.
 */
namespace DomainModel
{
    public class Snipped
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public int WordTitleCount { get; set; }
        public int WordTitleCountN { get; set; }
        public int WordTitleCountAll { get; set; }
        public int WordTextCount { get; set; }
        public int WordTextCountN { get; set; }
    }
}
