/*
 * Shape for parsing a bonus reply; Calculate and Redeem both deserialize into it.
 */
namespace Resto.Front.Api.ZenvoRia
{
  public class CalcResponse
  {
    public Bonuses bonuses { get; set; }
  }
}
