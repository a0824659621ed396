/*
 * Checks the helpers that all the plugin's jobs share: the JSON list storage behind order
 * bindings, LanronorStorage's add, replace and update rules, PluginLogger's order tags and
 * CredentialsHelper's PIN handling. Each test builds a Front over its own temporary directory. The
 * assertions then read data.json and plugin.log from that directory, so storage and logger must
 * take their file location from the Front that was built. Storage is opened through Open, and its
 * pause decides whether Add writes the file at once or later.
 */
using System;
using System.IO;
using System.Linq;
using FrontStandIn;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Plugins.Common.Helpers;
using Resto.Front.Api.Plugins.Common.Logger;
using Resto.Front.Api.Plugins.Common.Storage;
using Resto.Front.Api.Plugins.Common.Storage.Models;
using Xunit;

namespace Resto.Front.Api.ZenvoRia.Tests
{
    using Front = FrontStandIn.Front;

    /// <summary>The rules under job 9 and the helpers every job uses, with the stand-in front's context.</summary>
    public class CommonTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test gets its own empty
        /// directory and no file carries over from one test to another.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "zenvoria-" + Guid.NewGuid().ToString("N"));
        private readonly Front front;

        public CommonTests()
        {
            // The Front gets empty input and a throwaway writer because none of these tests
            // answers a prompt. It is built in the constructor, so it exists before any storage or
            // logger call in a test.
            front = new Front(directory, new StringReader(""), new StringWriter());
        }

        private string DataFile => Path.Combine(directory, "data.json");

        /// <summary>
        /// With the default pause of 0, the file is written inside Add, and both the reload test
        /// and the failed-save test rely on that. A positive pause defers the write.
        /// </summary>
        private static FileListJsonStorage<LanronorData> Open(int delaySavePauseSec = 0) =>
            new FileListJsonStorage<LanronorData>(new FileListJsonStorageOptions("data", null, delaySavePauseSec));

        [Fact]
        public void StorageSavesAndReloadsDroppingNullEntries()
        {
            var orderId = Guid.NewGuid();
            var storage = Open();
            storage.Add(new LanronorData { orderId = orderId, card = new Card { cardNumber = "1001" }, redeem = true });
            // Every "[" becomes "[null,", so the saved array now begins with a null entry. Single
            // below then proves that the reload drops the null and keeps the real entry with its
            // card and redeem flag.
            File.WriteAllText(DataFile, File.ReadAllText(DataFile).Replace("[", "[null,"));

            // A second instance has to read from the file, not from the first instance's memory.
            var item = Open().GetData().Single();

            Assert.Equal(orderId, item.orderId);
            Assert.Equal("1001", item.card.cardNumber);
            Assert.True(item.redeem);
        }

        [Fact]
        public void UnreadableFileIsKeptAsideAndGivesAnEmptyListWrittenBack()
        {
            Directory.CreateDirectory(directory);
            // Content that is not JSON must neither throw nor be lost. Loading it gives an empty
            // list, rewrites data.json as [], and keeps the old text unchanged in data.json.bak.
            File.WriteAllText(DataFile, "{ not json");

            Assert.Empty(Open().GetData());
            Assert.Equal("[]", File.ReadAllText(DataFile).Trim());
            Assert.Equal("{ not json", File.ReadAllText(DataFile + ".bak"));
        }

        [Fact]
        public void FailedSaveReachesTheCaller()
        {
            // A directory at data.json.tmp makes the save's temporary file impossible to create.
            // Add must let that error reach the caller.
            Directory.CreateDirectory(DataFile + ".tmp");
            var storage = Open();

            Assert.ThrowsAny<Exception>(() => storage.Add(new LanronorData { orderId = Guid.NewGuid() }));
        }

        [Fact]
        public void AddOrReplaceKeepsOneEntryPerOrderAndMissingUpdateIsFalse()
        {
            var storage = new LanronorStorage();
            var orderId = Guid.NewGuid();
            // Both entries share one orderId, so the second replaces the first and GetData returns
            // card 2.
            storage.AddData(new LanronorData { orderId = orderId, card = new Card { cardNumber = "1" } });
            storage.AddData(new LanronorData { orderId = orderId, card = new Card { cardNumber = "2" } });

            Assert.Equal("2", storage.GetData(orderId).card.cardNumber);
            // Update applies the action and returns true only when an entry for that order exists.
            // An unknown order gives false.
            Assert.True(storage.Update(orderId, x => x.accumulated = true));
            Assert.False(storage.Update(Guid.NewGuid(), x => x.accumulated = true));
            // The reload happens after Dispose, so the accumulated flag must be on disk by then.
            storage.Dispose();
            Assert.True(Open().GetData().Single().accumulated);
        }

        [Fact]
        public void DelayedSaveWritesAfterItsPause()
        {
            // With a one-second pause, the file is still missing right after Add. Harness.Wait
            // then polls until the delayed save lands with the entry in it.
            var storage = Open(delaySavePauseSec: 1);
            storage.Add(new LanronorData { orderId = Guid.NewGuid() });

            Assert.False(File.Exists(DataFile));
            Harness.Wait(() => File.Exists(DataFile) && File.ReadAllText(DataFile).Contains("orderId"));
        }

        [Fact]
        public void LoggerTagsOrdersKitchenOrdersAndIds()
        {
            var logger = new PluginLogger("Test");
            var order = new Order { Number = 12 };
            var id = order.Id.ToString();
            // The log shortens a Guid to its first and last four characters, so a Guid starting
            // 0123 and ending cdef shows as 0123..cdef.
            var shortId = id.Substring(0, 4) + ".." + id.Substring(id.Length - 4);

            logger.InfoOrder("paid", order);
            logger.WarnOrder("warned", order.Id);
            logger.ErrorOrder("failed", (Guid?)null);
            logger.InfoKOrder("cooked", new KitchenOrder { Id = order.Id, Number = 7 });

            var log = File.ReadAllText(Path.Combine(directory, "plugin.log"));
            // The bracket holds the logger's name and the calling method's name. An order adds "(O
            // #number-shortId)", a bare Guid adds "(O-shortId)", and a null Guid adds nothing, so
            // that line ends right after the message. A kitchen order adds "(KO #number-shortId)".
            Assert.Contains($"INFO [Test:LoggerTagsOrdersKitchenOrdersAndIds] paid (O #12-{shortId})", log);
            Assert.Contains($"WARN [Test:LoggerTagsOrdersKitchenOrdersAndIds] warned (O-{shortId})", log);
            Assert.Contains("ERROR [Test:LoggerTagsOrdersKitchenOrdersAndIds] failed" + Environment.NewLine, log);
            Assert.Contains($"cooked (KO #7-{shortId})", log);
        }

        [Fact]
        public void CredentialsFallBackToDefaultPinRefuseOthersAndPreferTheUser()
        {
            // A blank PIN still yields credentials. PIN 1111 on its own throws
            // UnauthorizedAccessException, but it succeeds when the front's user is passed with
            // it.
            Assert.NotNull(CredentialsHelper.GetCredentials(" "));
            Assert.Throws<UnauthorizedAccessException>(() => CredentialsHelper.GetCredentials("1111"));
            Assert.NotNull(CredentialsHelper.GetCredentials("1111", front.User));
        }

        /// <summary>
        /// Settable Id and Number let the test give the kitchen order the order's Id, so both tags
        /// share one short id.
        /// </summary>
        private class KitchenOrder : IKitchenOrder
        {
            public Guid Id { get; set; }
            public int Number { get; set; }
        }
    }
}
