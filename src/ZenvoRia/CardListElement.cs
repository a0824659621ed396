/*
 * Wraps one card inside the list returned by the phone search.
 */
namespace Resto.Front.Api.ZenvoRia
{
  public class CardListElement
  {
    public Card card { get; set; }
  }
}
