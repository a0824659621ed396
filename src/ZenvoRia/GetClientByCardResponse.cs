/*
 * Target of GetClientByCard's JSON parse; card stays null if the reply has no card key.
 */
namespace Resto.Front.Api.ZenvoRia
{
  public class GetClientByCardResponse
  {
    public Card card { get; set; }
  }
}
