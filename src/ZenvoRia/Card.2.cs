/*
 * Loyalty card record read from service replies and kept in stored order data; property names
 * match the JSON field names.
 */
namespace Resto.Front.Api.ZenvoRia
{
    public class Card
    {
        public string loyaltySystemId { get; set; }
        public string cardNumber { get; set; }
        public string cardHolder { get; set; }
        public string phone { get; set; }
        public string level { get; set; }
        public decimal discount { get; set; }
        public decimal bonus { get; set; }
    }
}
