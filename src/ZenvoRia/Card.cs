/*
 * Loyalty card record read from card and phone lookups and kept in each order's stored data.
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
