/*
 * Drives the plugin's jobs end to end through Harness. Each test picks a campaign kind and scripts
 * the console answers that the plugin's prompts will read in order. It then sends commands such as
 * order, button, payscreen, pay, close, refund, checkin and menu to the front. Settings.Default
 * and ZenvoRia.Storage are static, so each Harness sets them up again and the helpers read them
 * directly. Assertions look at printed output, the current order's discounts and payments, the
 * service's cards and request log, and the plugin log. Accrual after closing runs in the
 * background, so those tests poll with Harness.Wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.ZenvoRia.Properties;
using Xunit;

namespace Resto.Front.Api.ZenvoRia.Tests
{
    using Order = FrontStandIn.Order;

    /// <summary>
    /// The jobs of the plugin as the stand-in front drives them, against the loyalty stand-in.
    /// Cards: 1001 (balance 500, discount 10) and 1002 (balance 1200), both on phone 79001112233.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Returns the stored binding for the harness's current order, or null when no card is
        /// bound to it.
        /// </summary>
        private static LanronorData Binding(Harness t) => ZenvoRia.Storage.GetData(t.Order.Id);

        /// <summary>
        /// Both cases take campaign c1. Bonus has no hotel (propertyId 0), so HasActiveCampaign is
        /// false and the hotel warning is printed; it allows accrual and redeeming but gives no
        /// discount. StatusLevel gets property 201, with discount and accrual but no redeeming.
        /// </summary>
        [Theory]
        [InlineData("Bonus", 0, false, true)]
        [InlineData("StatusLevel", 201, true, false)]
        public void StartTakesTheFirstCampaignAndRegistersEverything(string kind, int propertyId, bool discount, bool redeem)
        {
            using (var t = new Harness(kind))
            {
                Assert.Equal("c1", Settings.Default.campaignId);
                Assert.Equal(kind, Settings.Default.kind);
                Assert.Equal(propertyId, Settings.Default.propertyId);
                Assert.Equal(propertyId != 0, Settings.Default.HasActiveCampaign);
                Assert.Equal(propertyId == 0, t.Output.ToString().Contains("Предупреждение: TravelLine: необходимо выбрать гостиницу"));
                Assert.Equal(new[] { discount, true, redeem }, new[] { Settings.Default.CandDiscount, Settings.Default.CanAccrue, Settings.Default.CanRedeem });
                // Starting registers four handlers with the front, and the unload test expects all
                // four to be released.
                Assert.Equal(4, t.Front.Registrations);
                // The log only says that the API key is set and never prints the key itself.
                Assert.Contains("api_key: <set>", t.Log);
                Assert.DoesNotContain(Harness.Key, t.Log);
            }
        }

        [Theory]
        [InlineData(null, "")]
        [InlineData("Bonus", "Неверный API ключ")]
        public void StartWithServiceErrorShowsItAndSwitchesTheFlagsOff(string kind, string message)
        {
            // The wrong key makes the service refuse. Start is false so the test can switch all
            // three flags on first and prove that Start itself switches them off. The expected
            // text after "TravelLine: " is empty for a null kind and is the service's message for
            // Bonus.
            using (var t = new Harness(kind, "2\n", key: "wrong", start: false))
            {
                Settings.Default.CandDiscount = Settings.Default.CanAccrue = Settings.Default.CanRedeem = true;
                t.Front.Start();
                // The scripted 2 answers the menu, which then reports that the plugin is not set
                // up.
                t.Run("menu");

                Assert.Contains("[TravelLine] Ошибка: TravelLine: " + message, t.Output.ToString());
                Assert.False(Settings.Default.CandDiscount || Settings.Default.CanAccrue || Settings.Default.CanRedeem);
                Assert.Contains("Плагин не настроен", t.Output.ToString());
            }
        }

        [Fact]
        public void SettingsMenuSavesTheChosenHotelAndCancelKeepsIt()
        {
            // The scripted answers walk the settings menu to hotel 102. Reload re-reads the stored
            // settings, so the asserts pass only if 102 was saved and not just held in memory.
            using (var t = new Harness("Bonus", "1\n2\n1\n\n2\n"))
            {
                t.Run("menu");

                Settings.Default.Reload();
                Assert.Equal(102, Settings.Default.propertyId);
                Assert.True(Settings.Default.HasActiveCampaign);
                Assert.Contains("Настройка завершена", t.Output.ToString());
            }
        }

        [Fact]
        public void PhoneWithTwoCardsOffersAChooserAndBindsTheChosenCard()
        {
            // The phone with spaces, brackets and dashes still finds both cards of 79001112233, so
            // it is reduced to digits before the search. The first 2 picks card 1002 from the
            // list, and its 1200 balance is then shown. The last 2 binds the card without
            // redeeming.
            using (var t = new Harness("Bonus", "phone +7 (900) 111-22-33\n2\n2\n"))
            {
                t.Run("order 1000", "button");

                Assert.Contains("  1) 1001" + Environment.NewLine + "  2) 1002", t.Output.ToString());
                Assert.Contains("Бонусный баланс: 1200", t.Output.ToString());
                Assert.Equal("1002", Binding(t).card.cardNumber);
                Assert.False(Binding(t).redeem);
            }
        }

        [Theory]
        [InlineData("card 9999", "Карта не найдена")]
        [InlineData("phone 70000000000", "Не найдена карта по номеру телефона")]
        public void CardNotFoundShowsAnErrorPopup(string input, string message)
        {
            using (var t = new Harness("Bonus", input + "\n"))
            {
                // A missing card and a phone with no cards both end in an error popup with the
                // service's text and store no binding.
                t.Run("order 1000", "button");

                Assert.Contains("== Ошибка: " + message, t.Output.ToString());
                Assert.Null(Binding(t));
            }
        }

        [Fact]
        public void StatusLevelCardDiscountIsAppliedAndUnbindRemovesIt()
        {
            using (var t = new Harness("StatusLevel", "barcode 1001\n1\n2\nbarcode 1001\n2\n"))
            {
                // The front's user for the plugin has its own PIN, set in user_pin.
                t.Front.User.Pin = "5555";
                Settings.Default["user_pin"] = "5555";
                t.Run("order 1234.56", "button");
                // Card 1001 carries a discount of 10 in this campaign. 10% of 1234.56 is 123.456,
                // which shows as 123.46 under the discount type MOP.
                var discount = t.Order.Discounts.Single();
                Assert.Equal(123.46m, discount.DiscountSum);
                Assert.Equal("MOP", discount.Discount.DiscountType.Name);

                // A second button press on the bound order shows the card again. The scripted 2
                // then unbinds it and takes the discount off.
                t.Run("button");
                Assert.Null(Binding(t));
                Assert.Empty(t.Order.Discounts);

                // Отвязать at the card's first display leaves no discount either.
                t.Run("button");
                Assert.Null(Binding(t));
                Assert.Empty(t.Order.Discounts);
            }
        }

        [Fact]
        public void BonusCampaignAddsNoDiscount()
        {
            // Only StatusLevel campaigns give a discount, so binding a card here adds none.
            using (var t = new Harness("Bonus", "track 1001\n2\n"))
            {
                t.Run("order 1000", "button");

                Assert.Equal("1001", Binding(t).card.cardNumber);
                Assert.Empty(t.Order.Discounts);
            }
        }

        [Fact]
        public void PaymentScreenAddsOneBonusPaymentOfTheAvailableBonus()
        {
            using (var t = new Harness("Bonus", "card 1001\n1\n"))
            {
                // The payment screen adds a bonus payment of the smaller of the order sum and the
                // balance, which is 300 of 500 here.
                t.Run("order 300", "button", "payscreen");
                Assert.Equal(300m, t.Order.PaymentItems.Single().Sum);

                // With the balance cut to 200, a second visit replaces the payment with one of 200
                // instead of adding another.
                t.Card("1001").bonus = 200;
                t.Run("payscreen");
                Assert.Equal(200m, t.Order.PaymentItems.Single().Sum);
                Assert.Equal("LanronorLoyalty", t.Order.PaymentItems.Single().Type.Name);
            }
        }

        [Fact]
        public void BonusPaymentBindsFirstThenPayRedeemsAtTheService()
        {
            using (var t = new Harness("Bonus", "phone 79001112233\n2\n1\n"))
            {
                // Choosing the bonus payment on an unbound order asks for the card first: the
                // phone, then 2 for card 1002, then 1 to redeem. That gives a payment of the full
                // 1000 within the 1200 balance.
                t.Run("order 1000", "pay LanronorLoyalty");
                Assert.Equal(1000m, t.Order.PaymentItems.Single().Sum);

                // Closing redeems the 1000 at the service, which leaves 1200 − 1000 = 200.
                t.Run("close");
                Assert.Equal(OrderStatus.Closed, t.Order.Status);
                Assert.Equal(200m, t.Card("1002").bonus);
            }
        }

        [Fact]
        public void BonusPaymentIsCancelledWhenRedeemingIsOff()
        {
            using (var t = new Harness("StatusLevel", "card 1002\n1\n"))
            {
                // StatusLevel does not allow redeeming, so the bonus payment is refused with a
                // message and nothing is added.
                t.Run("order 1000", "button", "pay LanronorLoyalty");

                Assert.Contains("Оплата не добавлена", t.Output.ToString());
                Assert.Empty(t.Order.PaymentItems);
            }
        }

        [Fact]
        public void ServiceErrorsFailTheBonusPaymentWithTheServiceMessage()
        {
            using (var t = new Harness("Bonus", "card 1001\n1\n"))
            {
                t.Run("order 1000", "button", "pay LanronorLoyalty");
                // The balance drops to 100 after the payment was added, so the service refuses the
                // redeem at close and the order stays New.
                t.Card("1001").bonus = 100;
                t.Run("close");
                Assert.Contains("Заказ не закрыт: Недостаточно бонусов на карте", t.Output.ToString());
                Assert.Equal(OrderStatus.New, t.Order.Status);

                // With no cards left at the service, a new bonus payment fails with the service's
                // text, and only the earlier payment remains.
                t.Service.Data.cards.Clear();
                t.Run("pay LanronorLoyalty");
                Assert.Contains("Оплата не добавлена: Карта не найдена", t.Output.ToString());
                Assert.Single(t.Order.PaymentItems);
            }
        }

        [Fact]
        public void RefundWarnsThatBonusesStaySpentAndOtmenaCancelsIt()
        {
            using (var t = new Harness("Bonus", "card 1001\n1\n2\n1\n2\n1\n"))
            {
                // The two full and two partial refunds each show the warning that spent bonuses
                // stay spent. The scripted answers after the card's 1 are 2, 1, 2, 1, so the
                // refunds are cancelled and done in turn.
                t.Run("order 1000", "button", "pay LanronorLoyalty", "pay Cash", "close", "refund", "refund", "refund 100", "refund 100");

                // Trim also strips the carriage return that a two-character Environment.NewLine
                // leaves before each '\n'.
                var lines = t.Output.ToString().Split('\n').Select(l => l.Trim()).ToList();
                Assert.Equal(4, lines.Count(l => l == "Внимание! При возврате списанные бонусы не будут возвращены!"));
                var cancelled = "Возврат не выполнен: Возврат отменен";
                Assert.Equal(new[] { cancelled, "Возврат выполнен", cancelled, "Возврат выполнен" }, lines.Where(l => l.StartsWith("Возврат")));
            }
        }

        [Fact]
        public void CheckinBindsTheFirstCardOfThePhoneAndAppliesItsDiscount()
        {
            using (var t = new Harness("StatusLevel", "1\n"))
            {
                t.Run("order 1000");
                // The phone in the request has spaces and still finds card 1001, the first card of
                // that phone. An empty answer means success, and 10% of 1000 gives the 100
                // discount.
                t.Run($"checkin {{\"orderId\": \"{t.Order.Id}\", \"phone\": \"+7 900 111 22 33\"}}");

                Assert.Contains("Ответ: \"\"", t.Output.ToString());
                Assert.Equal("1001", Binding(t).card.cardNumber);
                Assert.Equal(100m, t.Order.Discounts.Single().DiscountSum);
            }
        }

        /// <summary>
        /// Each bad request gets its own answer text and binds nothing. ORDER is replaced with the
        /// real order's Id, and 70000000000 has no card at the service.
        /// </summary>
        [Theory]
        [InlineData("", "Пустой запрос.")]
        [InlineData("{bad", "Некорректный JSON: ")]
        [InlineData("{\"phone\": \"79001112233\"}", "Не указан или неверный orderId.")]
        [InlineData("{\"orderId\": \"ORDER\"}", "Не указан номер телефона.")]
        [InlineData("{\"orderId\": \"ORDER\", \"phone\": \"70000000000\"}", "Пустой ответ при получении карты.")]
        public void CheckinAnswersEachErrorWithItsText(string request, string answer)
        {
            using (var t = new Harness("StatusLevel"))
            {
                t.Run("order 1000");
                t.Run("checkin " + request.Replace("ORDER", t.Order.Id.ToString()));

                Assert.Contains("Ответ: \"" + answer, t.Output.ToString());
                Assert.Null(Binding(t));
            }
        }

        [Fact]
        public void ClosingABoundOrderAccruesResultSumLessBonusPaymentsOnce()
        {
            // Card 1002 is bound with redeeming. The payment screen takes 1200 of the 3000 in
            // bonuses, and cash pays the remaining 1800.
            using (var t = new Harness("Bonus", "card 1002\n1\n"))
            {
                t.Run("order 3000", "button", "payscreen", "pay Cash", "close");
                // Accrual runs in the background after close, so the test waits for the stored
                // accumulated flag.
                Harness.Wait(() => Binding(t).accumulated);
                // Redeeming 1200 leaves a balance of 0, so the 90 is all accrual on 3000 − 1200 =
                // 1800.
                Assert.Equal(90m, t.Card("1002").bonus);

                // Closing again must not accrue a second time. The pause gives any stray
                // background accrual time to show before the balance is checked.
                t.Run("close");
                Thread.Sleep(300);
                Assert.Equal(90m, t.Card("1002").bonus);
            }
        }

        [Fact]
        public void AccrualIsSkippedForUnboundOrdersNothingLeftToAccrueOrAccrualOff()
        {
            using (var t = new Harness("Bonus", "card 1001\n1\ncard 1001\n2\n"))
            {
                // Each order command opens a new current order. This first one is closed without a
                // bound card.
                t.Run("order 100", "pay Cash", "close");
                Harness.Wait(() => t.Log.Contains("Accumulation skipped: client is not bound to order"));
                // The second order, bound to 1001 with redeeming, is paid in full from bonuses
                // (400 of 500), so nothing is left to accrue.
                t.Run("order 400", "button", "payscreen", "close");
                Harness.Wait(() => t.Log.Contains("Accumulation skipped: accumulation sum 0"));
                // The third order binds 1001 without redeeming, but accrual is switched off.
                Settings.Default.CanAccrue = false;
                t.Run("order 100", "button", "pay Cash", "close");
                Harness.Wait(() => t.Log.Contains("Accumulation skipped: accumulation is disabled in settings"));

                // No accrual request reached the service, and the balance left is 500 − 400 = 100.
                Assert.DoesNotContain("accumulations", t.ServiceLog.ToString());
                Assert.Equal(100m, t.Card("1001").bonus);
            }
        }

        [Fact]
        public void FailedAccrualLeavesTheOrderEligible()
        {
            using (var t = new Harness("Bonus", "card 1001\n2\n"))
            {
                t.Run("order 1000", "button", "pay Cash");
                // Changing the service's key makes the accrual request after close fail.
                t.Service.Data.apiKey = "changed";
                t.Run("close");

                Harness.Wait(() => t.Log.Contains("Error on accumulate bonuses: Неверный API ключ"));
                // The failed accrual leaves the flag false, so the order still counts as not
                // accrued.
                Assert.False(Binding(t).accumulated);
            }
        }

        [Fact]
        public void UnloadReleasesRegistrationsAndSavesTheBindings()
        {
            using (var t = new Harness("Bonus", "card 1001\n2\nquit\n"))
            {
                t.Run("order 1000", "button");
                // The scripted quit ends Run, which unloads the plugin.
                t.Front.Run();

                // Unloading releases all four registrations made at start and writes the bindings
                // to data.json.
                Assert.Equal(0, t.Front.Registrations);
                Assert.Contains(t.Order.Id.ToString(), File.ReadAllText(Path.Combine(t.DataDirectory, "data.json")));
            }
        }

        [Fact]
        public void BindingIsReadBackByTheNextPlugin()
        {
            Guid orderId;
            string directory;
            using (var t = new Harness("Bonus", "card 1001\n2\n"))
            {
                t.Run("order 1000", "button");
                orderId = t.Order.Id;
                directory = t.DataDirectory;
            }
            // A new Harness over the same data directory loads the binding the first one left, so
            // the binding survives a restart of the plugin.
            using (new Harness("Bonus", dataDirectory: directory))
                Assert.Equal("1001", ZenvoRia.Storage.GetData(orderId).card.cardNumber);
        }

        [Fact]
        public void WatcherQueuesOnlyAChangeIntoClosedAndForgetsRemovedOrders()
        {
            // The plugin is not started here; the watcher is fed order events by hand.
            using (new Harness(null, start: false))
            {
                var closed = new List<Guid>();
                var watcher = new OrderCloseWatcher();
                watcher.OrderClosedHandle += (sender, id) => closed.Add(id);
                var first = new Order { Status = OrderStatus.Closed };
                var second = new Order();

                // An order first seen already Closed is not reported, and neither is an update
                // that keeps it Closed.
                watcher.OnNext(new EntityChangedEventArgs<IOrder>(first, EntityEventType.Added));
                watcher.OnNext(new EntityChangedEventArgs<IOrder>(first, EntityEventType.Updated));
                watcher.OnNext(new EntityChangedEventArgs<IOrder>(second, EntityEventType.Added));
                second.Status = OrderStatus.Closed;
                // A change from New to Closed is reported.
                watcher.OnNext(new EntityChangedEventArgs<IOrder>(second, EntityEventType.Updated));
                // Removal makes the watcher forget the order, so the later Closed update counts as
                // a change again and first is reported after second.
                watcher.OnNext(new EntityChangedEventArgs<IOrder>(first, EntityEventType.Removed));
                watcher.OnNext(new EntityChangedEventArgs<IOrder>(first, EntityEventType.Updated));

                // Reports arrive asynchronously, so the test waits for both.
                Harness.Wait(() => closed.Count == 2);
                Assert.Equal(new[] { second.Id, first.Id }, closed);
                watcher.Dispose();
            }
        }

        [Fact]
        public void ErrorBodyThatIsNotJsonComesBackWhole()
        {
            using (var t = new Harness("Bonus"))
            {
                // Pointing the server at another path makes the service answer with an HTML page,
                // which GetCampaigns must return whole as the error.
                Settings.Default["server"] = ((string)Settings.Default["server"]).Replace("api/loyalty", "other");
                Lanronor.GetCampaigns(out var error);

                Assert.StartsWith("<h1>", error);
            }
        }
    }
}
