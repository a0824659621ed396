/*
 * Connects the front plugin to an external loyalty service. On load it reads the first loyalty
 * campaign to decide whether discounts, accrual and redemption are allowed. It then registers a
 * settings menu button, an order-screen button, an external "Checkin" operation, a payment system
 * and two order notifications. A card is bound to an order either by the cashier through the
 * order-screen button or by the external operation, and the binding is kept in the static Storage,
 * looked up by order id. Binding applies the card's percentage discount at once; the payment
 * screen re-applies it and, if the cashier chose to redeem, sets a loyalty payment to the
 * available bonus; the cheque step reports the non-bonus part of the sum for accrual.
 * Settings.Default holds the capability flags, the campaign and property ids and the user PIN that
 * authorizes every order change.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.ZenvoRia.Properties;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.ZenvoRia
{    
    [PluginLicenseModuleId(21108718)]
    public class ZenvoRia : IFrontPlugin
    {        
        /// <summary>
        /// Subscriptions are pushed in registration order; a stack makes Dispose release them in
        /// reverse order.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();

        /// <summary>
        /// Static so the static handlers (button click, ShowClientInfo, SetDiscount callers) can
        /// reach it; it is reassigned every time the plugin is constructed.
        /// </summary>
        public static ListStorage<LanronorData> Storage { get; set; }

        public void Dispose()
        {
            // Pops until empty, so each subscription is disposed once and a second Dispose call
            // finds nothing left.
            while(subscriptions.Count > 0)
            {
                subscriptions.Pop().Dispose();
            }
        }
        public static IPaymentType PaymentType
        {
            get
            {
                // Looked up on every access and never cached; null when no active type is found,
                // in which case BeforeDoCheque subtracts nothing from the accrual sum.
                return PluginContext.Operations.GetActivePaymentTypes("LanronorLoyalty").FirstOrDefault();
            }
        }
        public static IDiscountType DiscountType {
            get
            {
                // Exact name match against the configured discount type name; null when none
                // matches, and callers compare ids through DiscountType?.Id.
                return PluginContext.Operations.GetDiscountTypes().FirstOrDefault(x => x.Name == Settings.Default.discount_type);
            }
        }
        public ZenvoRia()
        {
            // Storage is created before anything else because every handler registered below reads
            // it.
            Storage = new ListStorage<LanronorData>("data.json");
            LanronorPaymentProcessor paymentProcessor = new LanronorPaymentProcessor();
            try {
                // Runs before the handlers are registered so the capability flags and campaignId
                // are already set; it catches its own exceptions, so a failed campaign request
                // does not stop registration.
                InitLoyalty();
                             
                // If any registration throws, the catch logs it and the later registrations are
                // skipped; the ones already pushed are still released by Dispose.
                subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu("TravelLine: настройка", SetupLanronor));
                subscriptions.Push(PluginContext.Operations.AddButtonToOrderEditScreen("TravelLine Loyalty", LanronorLoyaltyButtonClick));
                subscriptions.Push(PluginContext.Notifications.BeforeDoCheque.Subscribe(BeforeDoCheque));
                subscriptions.Push(PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(NavigatingToPaymentScreen));
                subscriptions.Push(PluginContext.Operations.RegisterPaymentSystem(paymentProcessor, false));
                subscriptions.Push(PluginContext.Operations.RegisterExternalOperation<string, string>("LanronorLoyalty", "Checkin", ExternalCheckinRequest));
                PluginContext.Log.InfoFormat("HasActiveCampaign: {0}\r\n" +
                    "CanAccrue: {1}\r\n" +
                    "CandDiscount: {2}\r\n" +
                    "CanRedeem: {3}\r\n" +
                    "campaignId: {4}\r\n" +
                    "propertyId: {5}\r\n",
                    Settings.Default.HasActiveCampaign,
                    Settings.Default.CanAccrue,
                    Settings.Default.CandDiscount,
                    Settings.Default.CanRedeem,
                    Settings.Default.campaignId,
                    Settings.Default.propertyId);
            } catch (Exception ex) {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Handles the external "Checkin" operation: the request is JSON with orderId and phone,
        /// and the reply is an empty string on success or a message text otherwise, so callers
        /// check for an empty reply. Checks run in order and return early: blank body, bad JSON,
        /// null result, empty orderId, blank phone, service error, no cards.
        /// </summary>
        private string ExternalCheckinRequest((string request, string extOperationId, int extUserId, Guid spawnContextKey) ctx)
        {
            try {
                PluginContext.Log.Info(ctx.request);
                if (string.IsNullOrWhiteSpace(ctx.request))
                {
                    return "Пустой запрос.";
                }
                CheckinRequest request;
                try
                {
                    request = JsonConvert.DeserializeObject<CheckinRequest>(ctx.request);
                }
                catch (JsonException ex)
                {
                    PluginContext.Log.Error(ex.ToString());
                    return "Некорректный JSON: " + ex.Message;
                }
                if (request == null)
                {
                    return "Не удалось разобрать запрос.";
                }
                if (request.orderId == Guid.Empty)
                {
                    return "Не указан или неверный orderId.";
                }
                if (string.IsNullOrWhiteSpace(request.phone))
                {
                    return "Не указан номер телефона.";
                }
                // A non-empty errors value from the service is passed back to the caller
                // unchanged.
                GetClientByPhoneResponse response = Lanronor.GetClientByPhone(Settings.Default.campaignId, request.phone, out string errors);
                if (!string.IsNullOrEmpty(errors))
                {
                    return errors;
                }
                if (response?.cards.Count == 0)
                {
                    return "Пустой ответ при получении карты.";
                }
                // Unlike the order-screen button, which lets the cashier choose among several
                // cards, this path always takes the first card.
                Card card = response.cards.FirstOrDefault().card;

                Storage.AddData(new LanronorData() { card = card, orderId = request.orderId }, true);
                LanronorData data = Storage.GetData(request.orderId);
                // Fetched before the popup; its FullSum is the base for the discount below.
                IOrder order = PluginContext.Operations.GetOrderById(request.orderId);

                // ShowClientInfo may unlink the card, which removes the storage entry, so the
                // second GetData check then skips the discount. Example: discount 10 and FullSum
                // 1234.50 give 123.45, rounded to two places.
                PluginContext.Operations.TryEditCurrentOrder(ctx2 =>
                {
                    ShowClientInfo(ctx2, data);
                    if (data.card.discount > 0 && Storage.GetData(request.orderId) != null)
                    {
                        SetDiscount(Math.Round(data.card.discount * order.FullSum / 100, 2), order, ctx2.Item2, null);
                    }
                });

                return "";
            } catch (Exception ex) {
                PluginContext.Log.Error(ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Runs when the cashier moves to payment; redemption and discount are both recalculated
        /// here so they match the order as it stands now.
        /// </summary>
        private void NavigatingToPaymentScreen((IOrder order, IPointOfSale pos, IOperationService operations, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) ctx)
        {
            PluginContext.Log.Info("NavigatingToPaymentScreen");
            try
            {
                LanronorData data = Storage.GetData(ctx.order.Id);
                // Redemption happens only if the cashier pressed the redeem button in
                // ShowClientInfo.
                if (data != null && data.redeem == true)
                {
                    // Calculated against ResultSum, the sum after discounts; on a service error
                    // the message is shown and the method returns before the discount step.
                    CalcResponse response = Lanronor.Calculate(Settings.Default.campaignId, data.card.cardNumber, ctx.order.ResultSum, out string errors);
                    if (!string.IsNullOrEmpty(errors))
                    {
                        PluginContext.Operations.AddErrorMessage(errors, "Lanronor");
                        return;
                    }
                    // Sum and max are both the available bonus with min 0; a zero bonus therefore
                    // deletes an existing loyalty payment in SetType.
                    SetType(PaymentType, ctx.order.Id, (decimal)response.bonuses.availableBonus, 0, (decimal)response.bonuses.availableBonus, ctx.operations);
                }
                var order = ctx.order;
                if (data != null && data.card.discount > 0)
                {
                    // Re-applied from FullSum on every navigation; SetDiscount returns early when
                    // the same type with the same sum is already the first applied discount, so
                    // repeats do not stack.
                    SetDiscount(Math.Round(data.card.discount * order.FullSum / 100, 2), order, ctx.operations);
                }                
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Brings one payment item of the given type in line with sum: existing and zero deletes
        /// it, existing and non-zero changes its sum and bounds, absent and non-zero adds it,
        /// absent and zero submits nothing. Changes are submitted with credentials from the
        /// configured user PIN.
        /// </summary>
        public static void SetType(IPaymentType type, Guid orderId, decimal sum, decimal min, decimal max, IOperationService operations)
        {
            // The order is re-read by id rather than taken from the caller so its payments list is
            // current.
            var order = PluginContext.Operations.GetOrderById(orderId);
            IEditSession editSession = operations.CreateEditSession();
            var item = order.Payments.FirstOrDefault(a => a.Type.Id == type.Id);
            if (item != null)
            {
                if (sum == 0)
                {
                    PluginContext.Log.InfoFormat("Delete type {0}", item.Type.Name);
                    editSession.DeletePaymentItem(item, order);                    
                }
                else
                {
                    PluginContext.Log.InfoFormat("Change type {0}", item.Type.Name);
                    editSession.ChangePaymentItemSum(sum, min, max, item, order);
                }
                operations.SubmitChanges(editSession, operations.AuthenticateByPin(Settings.Default.user_pin));
            }
            else if (sum != 0)
            {
                PluginContext.Log.InfoFormat("add type {0}", type.Name);
                // AddPaymentItem sets only the sum; the ChangePaymentItemSum call in the same
                // session also sets min and max.
                var paymentItem = editSession.AddPaymentItem(sum, null, type, order);
                editSession.ChangePaymentItemSum(sum, min, max, paymentItem, order);
                operations.SubmitChanges(editSession, operations.AuthenticateByPin(Settings.Default.user_pin));
            }
        }

        /// <summary>
        /// Accrual is requested only when a card is bound to the order and accrual is enabled.
        /// </summary>
        private void BeforeDoCheque((IOrder order, IReadOnlyCollection<IPaymentItem> payments, IOperationService operations, IViewManager viewManager) ctx)
        {
            LanronorData data = Storage.GetData(ctx.order.Id);

            if (data != null && Settings.Default.CanAccrue)
            {
                // The accrual base leaves out the bonus-paid part: ResultSum 1500 with a 300
                // loyalty payment gives 1200; with no such payment, or a null PaymentType, the
                // full 1500 is used.
                decimal sum = ctx.order.ResultSum - (ctx.payments.FirstOrDefault(x => x.Type.Id == PaymentType?.Id)?.Sum ?? 0);
                Lanronor.Accumulation(Settings.Default.campaignId, data.card.cardNumber, sum, out string errors);                
                if (!string.IsNullOrEmpty(errors))
                {
                    // A service error is logged and shown to the cashier; the handler does not
                    // throw on it.
                    PluginContext.Log.Error("Error on accumulate bonuses: " + errors);
                    PluginContext.Operations.AddErrorMessage("Бонусы не начислены: " + errors, "Lanronor");
                }
            }            
        }

        public static void LanronorLoyaltyButtonClick((IOrder order, IOperationService operation, IViewManager viewManager) ctx)
        {
            // An already bound order goes straight to the client popup (redeem, accrue or unlink)
            // instead of asking for a card again.
            LanronorData data = Storage.GetData(ctx.order.Id);

            if (data != null)
            {
                ShowClientInfo(ctx, data);
                return;
            }
            IInputDialogResult result = ctx.viewManager.ShowExtendedInputDialog("TravelLine Loyalty", "", new ExtendedInputDialogSettings
            {
                NumericInputMode = NumericInputMode.Free,
                TabTitleNumericString = "Номер карты",
                EnablePhone = true,
                TabTitlePhone = "Номер телефона",
                EnableCardSlider = true,
                TabTitleBarcode = "Сканирование карты",
                EnableBarcode = true,                
            });
            // A null result means the dialog was closed without input.
            if (result == null)
            {
                return;
            }
            PluginContext.Log.Info(JsonConvert.SerializeObject(result));
            Card card = null;
            if (result is PhoneInputDialogResult)
            {
                var phone = (result as PhoneInputDialogResult)?.PhoneNumber;
                var response = Lanronor.GetClientByPhone(Settings.Default.campaignId, phone, out string errors);
                if (!string.IsNullOrEmpty(errors))
                {
                    ctx.viewManager.ShowErrorPopup(errors);
                    return;
                }
                if (response.cards.Count == 0)
                {
                    ctx.viewManager.ShowErrorPopup("Не найдена карта по номеру телефона");
                    return;
                }
                else if(response.cards.Count > 1)
                {
                    // Several cards on one phone: the cashier picks by card number, and closing
                    // the chooser yields null and aborts.
                    card = ctx.viewManager.ShowChooserPopup("Выберите карту", response.cards.Select(x => x.card).ToList(), x => x.cardNumber,
                        null, ButtonWidth.Wide);
                    if (card == null)
                    {
                        return;
                    }
                }
                else
                {
                    card = response.cards.FirstOrDefault().card;
                }

            }
            else if(result is BarcodeInputDialogResult || result is CardInputDialogResult || result is StringInputDialogResult)
            {
                // Only one of these casts succeeds, so this takes the barcode, the card's track 2
                // or the typed text, whichever kind the dialog returned.
                var barcode = (result as BarcodeInputDialogResult)?.Barcode ?? (result as CardInputDialogResult)?.Track2 ?? (result as StringInputDialogResult)?.Result;
                GetClientByCardResponse response = Lanronor.GetClientByCard(Settings.Default.campaignId, barcode, out string errors);
                if (!string.IsNullOrEmpty(errors))
                {
                    ctx.viewManager.ShowErrorPopup(errors);
                    return;
                }
                card = response.card;
            }
            // Also reached when the dialog returned some other result type, since card is still
            // null then.
            if (card == null)
            {
                ctx.viewManager.ShowErrorPopup("Карта не найдена");
                return;
            }
            Storage.AddData(new LanronorData() { card = card, orderId = ctx.order.Id }, true);
            data = Storage.GetData(ctx.order.Id);
            ShowClientInfo(ctx, data);
            // The GetData re-check skips the discount when ShowClientInfo unlinked the card.
            // Example: discount 5 and FullSum 999.99 give 49.9995, rounded to 50.00.
            if(data.card.discount > 0 && Storage.GetData(ctx.order.Id) != null)
            {
                SetDiscount(Math.Round(data.card.discount * ctx.order.FullSum / 100, 2), ctx.order, ctx.operation);
            }
        }

        /// <summary>
        /// With redemption allowed and a positive bonus the buttons are Redeem (true), Accrue
        /// (false) and Unlink (null); otherwise only Accrue, mapped to false, and Unlink, which
        /// leaves null. Null removes the storage entry and this plugin's discount.
        /// </summary>
        private static void ShowClientInfo((IOrder order, IOperationService operation, IViewManager viewManager) ctx, LanronorData data )
        {
            string client = GetClientText(data);
            bool? dialogResult = null;
            if (Settings.Default.CanRedeem && data.card.bonus > 0)
            {
                // можно списывать бонусы
                dialogResult = ctx.viewManager.ShowYesNoCancelPopup("TravelLineLoyalty", client, "Списать", "Начислить", "Отвязать");
            }
            else
            {
                // можно только начислить
                if (ctx.viewManager.ShowYesNoPopup("TravelLineLoyalty", client, "Начислить", "Отвязать"))
                {
                    dialogResult = false;
                }
            }
            if (dialogResult == null)
            {
                Storage.RemoveData(ctx.order.Id);
                ClearDiscount(ctx.operation, ctx.order);
            }
            // Set even after an unlink, where it becomes false; NavigatingToPaymentScreen later
            // reads redeem from the stored entry.
            data.redeem = dialogResult.GetValueOrDefault();
        }
        private static string GetClientText(LanronorData data)
        {
            return "Бонусная система\r\n" +
                $"Карта #{data.card.cardNumber}\r\n" +
                $"ФИО: {data.card.cardHolder}\r\n" +
                $"Телефон: {data.card.phone}\r\n" +
                $"Уровень: {data.card.level}\r\n" +
                $"Бонусный баланс: {data.card.bonus}\r\n" +
                $"Скидка: {data.card.discount}\r\n";
        }


        /// <summary>
        /// Loops until the cashier presses cancel on the summary popup; each choice is saved at
        /// once and the summary is shown again with the new values.
        /// </summary>
        private void SetupLanronor((IViewManager viewManager, IReceiptPrinter receiptPrinter) ctx)
        {
            while (true)
            {
                if(!ctx.viewManager.ShowYesNoPopup("TravelLineLoyalty", GetText(), "Настройка", "Отмена"))
                {
                    break;
                }
                // properties is filled by InitLoyalty from the first campaign; an index of -1 is
                // treated as no choice and leaves the settings unchanged.
                var index = ctx.viewManager.ShowChooserPopup("TravelLineLoyalty\r\n\r\nВыберите отель для данного терминала", properties.Select(x => x.ToString()).ToList());
                if (index != -1)
                {
                    Settings.Default.propertyId = properties[index];
                    Settings.Default.HasActiveCampaign = true;
                    Settings.Default.Save();
                }                
            }
        }

        /// <summary>
        /// Key masking: Substring(15) drops the first 15 characters and PadLeft to length plus 15
        /// puts 30 asterisks in front, so a 40-character key shows 30 stars and its last 25
        /// characters; Substring throws ArgumentOutOfRangeException for keys shorter than 15.
        /// </summary>
        private string GetText()
        {
            return (Settings.Default.HasActiveCampaign ? "Настройка завершена" : "Плагин не настроен") + Environment.NewLine +
                    "API ключ: " + Settings.Default.api_key.Substring(15).PadLeft(Settings.Default.api_key.Length + 15, '*') + Environment.NewLine +
                    "PropertyId: " + (Settings.Default.propertyId == 0 ? "Не задан" : Settings.Default.propertyId.ToString()) + Environment.NewLine +
                    "Тип компании: " + Settings.Default.kind + Environment.NewLine;
        }

        /// <summary>
        /// Property ids of the first campaign; empty until InitLoyalty succeeds.
        /// </summary>
        static List<int> properties = new List<int>();

        /// <summary>
        /// Reads campaigns from the service and stores the campaign id, kind, property and
        /// capability flags in Settings.Default; failures disable discount, accrual and redemption.
        /// </summary>
        static void InitLoyalty()
        {
            try
            {
                GetCampaignsResponse response = Lanronor.GetCampaigns(out string errors);
                // An empty campaign list is handled like a service error, so all three
                // capabilities are turned off below.
                if (string.IsNullOrEmpty(errors) && response.campaigns.Count == 0)
                    errors = "нет кампаний лояльности";
                if (!string.IsNullOrEmpty(errors))
                {
                    PluginContext.Operations.AddErrorMessage("TravelLine: " + errors, "TravelLine");
                    Settings.Default.CandDiscount = false;
                    Settings.Default.CanAccrue = false;
                    Settings.Default.CanRedeem = false;
                }
                else
                {
                    var campaignItem = response.campaigns.FirstOrDefault();
                    // properties is assigned the campaign's list itself, so SetupLanronor offers
                    // exactly these ids.
                    properties = campaignItem.campaign.propertyIds;

                    // A single property is selected automatically; with several, the saved choice
                    // stays until the cashier picks one in SetupLanronor.
                    Settings.Default.propertyId = campaignItem.campaign.propertyIds.Count == 1 ? campaignItem.campaign.propertyIds[0] : Settings.Default.propertyId;
                    Settings.Default.campaignId = campaignItem.campaign.campaignId;
                    Settings.Default.kind = campaignItem.campaign.kind;
                    // Здесь будем заполнять возможности плагина в зависимости от типа компании.
                    switch (Settings.Default.kind)
                    {
                        // Kinds other than these two leave the three capability flags as they were
                        // last saved.
                        case "StatusLevel":
                            Settings.Default.CandDiscount = true;
                            Settings.Default.CanAccrue = true;
                            Settings.Default.CanRedeem = false;
                            break;
                        case "Bonus":
                            Settings.Default.CandDiscount = false;
                            Settings.Default.CanAccrue = true;
                            Settings.Default.CanRedeem = true;
                            break;
                    }
                    // Zero means no property is chosen, so the campaign is marked inactive until
                    // one is selected.
                    if (Settings.Default.propertyId == 0)
                    {
                        PluginContext.Operations.AddWarningMessage("TravelLine: необходимо выбрать гостиницу в настройках", "TravelLine");
                        Settings.Default.HasActiveCampaign = false;
                    }
                    else
                    {
                        Settings.Default.HasActiveCampaign = true;
                    }
                }
                // Saved in both branches, so flags turned off after a failure persist too; an
                // exception before this point skips the save.
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Replaces this plugin's discount on the order with a flexible sum discount of
        /// discount_sum, optionally spread over items by itemsIdWithSum; does nothing when
        /// discounts are disabled.
        /// </summary>
        public static void SetDiscount(decimal discount_sum, IOrder order, IOperationService os, List<(Guid, decimal)> itemsIdWithSum = null)
        {
            if (!Settings.Default.CandDiscount)
            {
                PluginContext.Log.Info("Discount cant be applied");
                return;
            }
            PluginContext.Log.Info("Discounts: " + JsonConvert.SerializeObject(order.AppliedDiscounts, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));

            var applyedSum = order.AppliedDiscounts.FirstOrDefault();
            // Only the first applied discount is checked: same type and exactly the same sum means
            // nothing to do; any difference leads to clearing and adding again.
            if(applyedSum != null && applyedSum.Discount.DiscountType.Id == DiscountType?.Id && applyedSum.DiscountSum == discount_sum)
            {
                PluginContext.Log.Info("Скидка уже присутствует");
                return;
            }
            // Orders in Bill status are left untouched; ClearDiscount also skips Bill and Closed
            // orders.
            if (order.Status == OrderStatus.Bill)
            {
                return;
            }
            // The old discount is removed first so the new one replaces it instead of stacking; a
            // zero sum therefore only clears.
            ClearDiscount(os, order);

            PluginContext.Log.Info("SetDiscount sum: " + discount_sum.ToString());
            PluginContext.Log.Info("DiscountType: " + DiscountType?.Name);            
            try
            {
                if (discount_sum > 0)
                {
                    // The order is re-read by id so the call sees it after ClearDiscount rather
                    // than the snapshot passed in.
                    os.AddFlexibleSumDiscount(discount_sum, DiscountType, PluginContext.Operations.GetOrderById(order.Id), os.AuthenticateByPin(Settings.Default.user_pin));
                    if (itemsIdWithSum != null)
                    {
                        // Only entries with a positive sum are passed on.
                        os.ChangeSelectiveDiscount(itemsIdWithSum.Where(x => x.Item2 > 0).ToList(),
                           PluginContext.Operations.GetOrderById(order.Id), DiscountType, os.AuthenticateByPin(Settings.Default.user_pin));
                    }
                }
            }
            catch (EntityUsingException ex)
            {
                // EntityUsingException is logged by message only; any other exception is logged in
                // full.
                PluginContext.Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Removes this plugin's discount type from the order unless the re-read order is already
        /// in Bill or Closed status.
        /// </summary>
        internal static void ClearDiscount(IOperationService os, IOrder order)
        {
            try
            {
                order = PluginContext.Operations.GetOrderById(order.Id);
                if(order.Status == OrderStatus.Bill || order.Status == OrderStatus.Closed)
                {
                    return;
                }
                PluginContext.Log.Info("ClearDiscount");
                // Only the first applied discount of DiscountType is deleted; if DiscountType is
                // null, reading its Id throws and the catch logs it.
                if (order.AppliedDiscounts.FirstOrDefault(a => a.Discount.DiscountType.Id == DiscountType.Id)?.Discount != null)
                {
                    os.DeleteDiscount(order.AppliedDiscounts.FirstOrDefault(a => a.Discount.DiscountType.Id == DiscountType.Id)?.Discount,
                       PluginContext.Operations.GetOrderById(order.Id), os.AuthenticateByPin(Settings.Default.user_pin));
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }
    }
}
