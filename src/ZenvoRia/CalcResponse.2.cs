/*
 * Bonus totals deserialized from JSON replies by Calculate and Redeem, held as whole numbers.
 */
namespace Resto.Front.Api.ZenvoRia
{
    public class CalcResponse
    {
        public Bonuses bonuses { get; set; }
    }
    public class Bonuses
    {
        public int totalBonus { get; set; }
        public int availableBonus { get; set; }
    }
}
