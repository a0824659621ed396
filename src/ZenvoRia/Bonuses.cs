/*
 * Holds the total and available bonus counts from a bonus calculation reply.
 */
namespace Resto.Front.Api.ZenvoRia
{
  public class Bonuses
  {
    public int totalBonus {get;set;}

    public int availableBonus { get; set; }
    
  }
}
