/*
 * Wraps the loyalty service's REST endpoints. Each method builds a campaign-scoped path and calls
 * the class's Get or Send helper, which hands back the response text and an out error string. The
 * methods that return data deserialize that text with Newtonsoft.Json only when error is null or
 * empty; otherwise they return null, so callers must check error before using the result.
 * Accumulation and Calculate stamp each request with the configured property id and the local
 * time, and send amounts in RUB.
 */
using Newtonsoft.Json;
using System;

namespace Resto.Front.Api.ZenvoRia
{
    public static partial class Lanronor
    {
        /// <summary>
        /// Lists campaigns; the other methods take a campaign string that goes into the same
        /// /v1/campaigns path.
        /// </summary>
        public static GetCampaignsResponse GetCampaigns(out string error) {
            var result = Lanronor.Get("/v1/campaigns", out error);
            if (!String.IsNullOrEmpty(error)) return null;
            return JsonConvert.DeserializeObject<GetCampaignsResponse>(result);
        }

        public static GetClientByCardResponse GetClientByCard(string campaign, string card, out string error)
        {
            // The card number is placed into the path as given.
            var result = Lanronor.Get($"/v1/campaigns/{campaign}/cards/{card}", out error);
            if (!String.IsNullOrEmpty(error)) return null;
            return JsonConvert.DeserializeObject<GetClientByCardResponse>(result);
        }
        /// <summary>
        /// Posts an accumulation of sum for the card; the reply text is dropped, so only error
        /// tells whether it worked, and the receipt number is sent empty.
        /// </summary>
        internal static void Accumulation(string campaign, string card, decimal sum, out string error)
        {
            Lanronor.Send($"/v1/campaigns/{campaign}/cards/{card}/accumulations", new
            {
                accumulation = new
                {
                    propertyId = Properties.Settings.Default.propertyId.ToString(),
                    date = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    totalAmount = new { currency = "RUB", sum },
                    receiptInfo = new { number="", type="-", cheque = "Service"}
                }
                }, out error);
        }

        /// <summary>
        /// Asks how many bonuses the card can spend on a purchase of sum; the reply fills Bonuses
        /// with totalBonus and availableBonus.
        /// </summary>
        internal static CalcResponse Calculate(string campaign, string card, decimal sum, out string error)
        {
            var result = Lanronor.Send($"/v1/campaigns/{campaign}/cards/{card}/calculate-available-bonuses", new
            {
                calculation = new
                {
                    propertyId = Properties.Settings.Default.propertyId.ToString(),
                    date = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    purchase = new
                    {
                        totalAmount = new { currency = "RUB", sum },
                        receiptType = "Service"
                    }
                }
            }, out error);
            
            if (!String.IsNullOrEmpty(error)) return null;
            return JsonConvert.DeserializeObject<CalcResponse>(result);
        }
        
        internal static GetClientByPhoneResponse GetClientByPhone(string campaign, string phone, out string error)
        {
            // The phone number goes into the query string as passed in.
            var result = Lanronor.Get($"/v1/campaigns/{campaign}/cards/search?phone={phone}", out error);
            if (!String.IsNullOrEmpty(error)) return null;
            return JsonConvert.DeserializeObject<GetClientByPhoneResponse>(result);
        }
        /// <summary>
        /// Charges bonuses as a payment under transaction_id. Declared to return object, it returns
        /// a CalcResponse on success and null when error is set.
        /// </summary>
        internal static object Redeem(string campaign, string transaction_id, string card, decimal sum, out string error)
        {
            string result = Lanronor.Send($"/v1/campaigns/{campaign}/cards/{card}/payments", new
            {
                payment = new
                {
                    transactionId = transaction_id,
                    charge = (int)(sum),
                    receiptInfo = new
                    {
                        type = "Charges",
                        cheque = "Service"
                    }
                }
            },out error);

            if (!String.IsNullOrEmpty(error)) return null;
            return JsonConvert.DeserializeObject<CalcResponse>(result);
        }
    }
}
