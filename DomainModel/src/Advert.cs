/*
 * Plain data for one advert: its id, image, text and link address.
 */
namespace DomainModel
{
    public class Advert
    {
        public string Id { get; set; }
        public string Image { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }
}
