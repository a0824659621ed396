using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FrontStandIn;
using LoyaltyService;
using Resto.Front.Api.ZenvoRia.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Resto.Front.Api.ZenvoRia.Tests
{
    using Front = FrontStandIn.Front;

    /// <summary>
    /// The stand-in front on a temporary data directory, the loyalty stand-in on a free port with
    /// the test's own data, and the plugin's settings pointed at it. Dialog answers come from
    /// the script given here; commands go through Run.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        public const string Key = "test-key";

        public static readonly string Data = @"{ 'apiKey': 'test-key', 'accrualPercent': 5,
            'campaigns': [ { 'campaignId': 'c1', 'kind': 'KIND', 'propertyIds': PROPERTIES } ],
            'cards': [
                { 'cardNumber': '1001', 'cardHolder': 'Иванов', 'phone': '+7 900 111-22-33', 'level': 'Gold', 'discount': 10, 'bonus': 500 },
                { 'cardNumber': '1002', 'cardHolder': 'Иванова', 'phone': '+7 900 111-22-33', 'level': 'Silver', 'discount': 0, 'bonus': 1200 } ] }";

        public readonly StringWriter Output = new StringWriter();
        public readonly StringWriter ServiceLog = new StringWriter();
        public readonly string DataDirectory;
        public readonly LoyaltyServer Service;
        public readonly Front Front;

        /// <param name="kind">Bonus (two hotels), StatusLevel (one hotel), or null for no service listening.</param>
        public Harness(string kind, string answers = "", string key = Key, string dataDirectory = null, bool start = true)
        {
            DataDirectory = dataDirectory ?? Path.Combine(Path.GetTempPath(), "zenvoria-" + Guid.NewGuid().ToString("N"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = $"http://127.0.0.1:{port}/api/loyalty";
            if (kind != null)
            {
                var dataFile = Path.GetTempFileName();
                File.WriteAllText(dataFile, Data.Replace("KIND", kind).Replace("PROPERTIES", kind == "Bonus" ? "[101, 102]" : "[201]"));
                Service = new LoyaltyServer(url, dataFile, TextWriter.Synchronized(ServiceLog));
            }
            Settings.Default.Reset();
            // Mono saves the user-scoped settings it has not read as empty values, discount_type too.
            Settings.Default.discount_type = "MOP";
            Settings.Default["server"] = url;
            Settings.Default["api_key"] = key;
            Front = new Front(DataDirectory, new StringReader(answers), Output);
            if (start)
                Front.Start();
        }

        public Order Order => Front.CurrentOrder;

        public LoyaltyService.Card Card(string number) => Service.Data.cards.First(c => c.cardNumber == number);

        /// <summary>Read with the file shared, so the plugin's log writes on other threads don't fail.</summary>
        public string Log
        {
            get
            {
                using (var reader = new StreamReader(new FileStream(Path.Combine(DataDirectory, "plugin.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }
        }

        public void Run(params string[] commands)
        {
            foreach (var command in commands)
                Front.Execute(command);
        }

        public static void Wait(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        public void Dispose()
        {
            Front.Plugin?.Dispose();
            Service?.Dispose();
        }
    }
}
