// Stand-in loyalty service: LoyaltyService.exe DATA_FILE [BASE_URL], run with mono; one line a request.
using System;
using System.Threading;

namespace LoyaltyService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var baseUrl = args.Length > 1 ? args[1] : "http://127.0.0.1:5080/api/loyalty/";
            using (new LoyaltyServer(baseUrl, args.Length > 0 ? args[0] : "bonus.json", Console.Out))
            {
                Console.WriteLine($"Loyalty stand-in at {baseUrl}, data {(args.Length > 0 ? args[0] : "bonus.json")}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
