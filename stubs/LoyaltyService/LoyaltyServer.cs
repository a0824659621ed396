// Stand-in for the loyalty HTTP service that the plugin's Lanronor.cs calls: campaigns, cards by
// number and by phone, available bonuses, payments and accumulations, on HttpListener. Campaigns
// and cards come from a data file; balances change in memory as bonuses are redeemed and accrued.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LoyaltyService
{
    public class LoyaltyData
    {
        public string apiKey { get; set; }
        public decimal accrualPercent { get; set; }
        public List<Campaign> campaigns { get; set; }
        public List<Card> cards { get; set; }
    }

    public class Campaign
    {
        public string campaignId { get; set; }
        public string kind { get; set; }
        public List<int> propertyIds { get; set; }
    }

    public class Card
    {
        public string cardNumber { get; set; }
        public string cardHolder { get; set; }
        public string phone { get; set; }
        public string level { get; set; }
        public decimal discount { get; set; }
        public decimal bonus { get; set; }
    }

    public sealed class LoyaltyServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string basePath;
        private readonly TextWriter log;

        /// <param name="baseUrl">Such as http://127.0.0.1:5080/api/loyalty/</param>
        public LoyaltyServer(string baseUrl, string dataFile, TextWriter log)
        {
            Data = JsonConvert.DeserializeObject<LoyaltyData>(File.ReadAllText(dataFile));
            this.log = log;
            baseUrl = baseUrl.TrimEnd('/') + "/";
            basePath = new Uri(baseUrl).AbsolutePath;
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public LoyaltyData Data { get; }

        public void Dispose() => listener.Close();

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = context.Request;
                Card card = null;
                int status;
                object answer;
                try
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    (status, answer) = Answer(request, body, ref card);
                }
                catch (Exception e)
                {
                    (status, answer) = Error(400, "Неверный запрос: " + e.Message);
                }
                log.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {status}" + (card == null ? "" : $", карта {card.cardNumber}, баланс {card.bonus}"));
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>Routes v1/campaigns[/{campaignId}/cards/{cardNumber|search}[/{operation}]].</summary>
        private (int, object) Answer(HttpListenerRequest request, string body, ref Card card)
        {
            if (request.Headers["X-API-KEY"] != Data.apiKey)
                return Error(401, "Неверный API ключ");
            var path = request.Url.AbsolutePath.Substring(basePath.Length).Trim('/').Split('/');
            if (path.Length < 2 || path[0] != "v1" || path[1] != "campaigns")
                return Error(404, "Неизвестный запрос");
            if (path.Length == 2)
                return (200, new { campaigns = Data.campaigns.Select(c => new { campaign = c }) });
            if (path.Length < 5 || path[3] != "cards" || Data.campaigns.All(c => c.campaignId != path[2]))
                return Error(404, "Кампания не найдена");
            if (path.Length == 5 && path[4] == "search")
            {
                var phone = Digits(request.QueryString["phone"]);
                return (200, new { cards = Data.cards.Where(c => Digits(c.phone) == phone).Select(c => new { card = c }) });
            }
            card = Data.cards.FirstOrDefault(c => c.cardNumber == path[4]);
            if (card == null)
                return Error(404, "Карта не найдена");
            if (path.Length == 5)
                return (200, new { card });
            var json = JObject.Parse(body);
            switch (path[5])
            {
                case "calculate-available-bonuses":
                    var amount = json["calculation"]["product"]["amount"]["amount"].Value<decimal>();
                    return (200, new { bonuses = new { totalBonus = (int)card.bonus, availableBonus = (int)Math.Min(card.bonus, amount) } });
                case "payments":
                    var bonusAmount = json["payment"]["bonusAmount"].Value<int>();
                    if (bonusAmount > card.bonus)
                        return Error(400, "Недостаточно бонусов на карте");
                    card.bonus -= bonusAmount;
                    return (200, new { bonuses = new { totalBonus = (int)card.bonus, availableBonus = (int)card.bonus } });
                case "accumulations":
                    var accrued = Math.Floor(json["accumulation"]["amount"]["amount"].Value<decimal>() * Data.accrualPercent / 100);
                    card.bonus += accrued;
                    return (200, new { accumulation = new { bonusAmount = accrued } });
            }
            return Error(404, "Неизвестный запрос");
        }

        private static (int, object) Error(int status, string message) => (status, new { message });

        private static string Digits(string text) => new string((text ?? "").Where(char.IsDigit).ToArray());
    }
}
