/*
 * Reply of GetClientByCard: the single card found for a campaign and card number.
 */
namespace Resto.Front.Api.ZenvoRia
{
    public class GetClientByCardResponse
    {
        public Card card { get; set; }
    }
}
