using System.Collections.Generic;
using DomainModel;
using Services;
using Xunit;

namespace Tests
{
    public class SearchTests
    {
        [Fact]
        public void CountsStemmedWordsInTitlesAndTexts()
        {
            var result = new SearchEngineResult
            {
                SearchString = "купить книги",
                Snippeds = new List<Snipped>
                {
                    new Snipped { Title = "Купить книги дёшево", Text = "Купить книгу или купить книги" },
                    new Snipped { Title = "Новые книги", Text = "О погоде" }
                }
            };

            new Search().WordTitleCount(result).WordTitleCountN(result).WordTitleCountAll(result).WordSnippedCount(result).WordSnippedCountN(result);

            var first = result.Snippeds[0];
            var second = result.Snippeds[1];
            Assert.Equal(new[] { 1, 1, 1, 2, 1 }, new[] { first.WordTitleCount, first.WordTitleCountN, first.WordTitleCountAll, first.WordTextCount, first.WordTextCountN });
            Assert.Equal(new[] { 0, 1, 0, 0, 0 }, new[] { second.WordTitleCount, second.WordTitleCountN, second.WordTitleCountAll, second.WordTextCount, second.WordTextCountN });
            Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { result.WordTitleCount, result.WordTitleCountN, result.WordTitleCountAll, result.WordSnippedCount, result.WordSnippedCountN });
        }
    }
}
