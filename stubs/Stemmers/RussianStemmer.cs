// Stand-in for the Iveonik.Stemmers library, which no registry here serves: only the member that
// Search calls. The stemming is handed to Lucene.Net's Snowball Russian stemmer; a word that is not
// Russian comes back as it is.
namespace Iveonik.Stemmers
{
    public class RussianStemmer
    {
        private readonly Lucene.Net.Tartarus.Snowball.Ext.RussianStemmer _stemmer = new Lucene.Net.Tartarus.Snowball.Ext.RussianStemmer();

        public string Stem(string word)
        {
            _stemmer.SetCurrent(word);
            _stemmer.Stem();
            return _stemmer.Current;
        }
    }
}
