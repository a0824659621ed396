/*
 * Plugin for the Resto front API that ties a loyalty card to an order, applies the card's
 * percentage discount, adds a loyalty payment for redeemed bonuses, and accrues bonuses when the
 * order closes. The constructor first calls InitLoyalty, which reads the campaign list and sets
 * the CandDiscount, CanAccrue and CanRedeem flags in settings. It then registers a menu button, an
 * order-screen button, a payment-screen hook, a payment system and an external "Checkin"
 * operation. Per-order state lives in the static Storage, keyed by order id. A card is bound
 * either by LanronorLoyaltyButtonClick or by ExternalCheckinRequest, and ShowClientInfo records
 * the redeem choice. NavigatingToPaymentScreen later reads that choice, and OnOrderClosed accrues
 * bonuses once per order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.Plugins.Common.Helpers;
using Resto.Front.Api.Plugins.Common.Logger;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.ZenvoRia
{
	[PluginLicenseModuleId(21108718)]
	public class ZenvoRia : IFrontPlugin, IDisposable
	{
		/// <summary>
		/// Every registration result is pushed here, so Dispose pops and unregisters them in
		/// reverse order.
		/// </summary>
		private readonly Stack<IDisposable> disposables = new Stack<IDisposable>();
		private readonly OrderCloseWatcher orderCloseWatcher;
		private static readonly PluginLogger _logger = new PluginLogger("ZenvoRia");
		/// <summary>
		/// Property ids of the first campaign, filled by InitLoyalty and offered as choices in
		/// SetupLanronor.
		/// </summary>
		private static List<int> properties = new List<int>();
		/// <summary>
		/// 0 while live, 1 once Dispose has started, 2 after Dispose has finished.
		/// </summary>
		private int disposeState;

		/// <summary>
		/// Static and replaced by each constructor call, so every handler in the class shares the
		/// most recently created storage.
		/// </summary>
		public static LanronorStorage Storage { get; set; }

		public static IPaymentType PaymentType
		{
			// Returns null when no active payment type is found under that name.
			get { return PluginContext.Operations.GetActivePaymentTypes("LanronorLoyalty").FirstOrDefault(); }
		}

		public static IDiscountType DiscountType
		{
			get
			{
				// Matched by exact name against the discount_type setting, and null when nothing
				// matches.
				return PluginContext.Operations.GetDiscountTypes()
					.FirstOrDefault(x => x.Name == Properties.Settings.Default.discount_type);
			}
		}

		public ZenvoRia()
		{
			// Created outside the try, so Storage exists even when later setup fails; Dispose
			// relies on it being set.
			Storage = new LanronorStorage();
			var paymentProcessor = new LanronorPaymentProcessor();
			try
			{
				orderCloseWatcher = new OrderCloseWatcher();
				orderCloseWatcher.OrderClosedHandle += OnOrderClosed;

				// Runs before any UI registration, so the capability flags in settings are already
				// updated when the handlers are hooked up.
				InitLoyalty();

				// Each Push keeps the returned handle, and Dispose releases these in reverse
				// order.
				disposables.Push(PluginContext.Operations.AddButtonToPluginsMenu("TravelLine: настройка", SetupLanronor));

				disposables.Push(PluginContext.Operations.AddButtonToOrderEditScreen(
					  "TravelLine Loyalty",
					  LanronorLoyaltyButtonClick));

				disposables.Push(PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(
						NavigatingToPaymentScreen));

				disposables.Push(PluginContext.Operations
					.RegisterPaymentSystem(paymentProcessor));

				disposables.Push(PluginContext.Operations.RegisterExternalOperation<string, string>(
					"LanronorLoyalty", "Checkin", x => ExternalCheckinRequest(x)));

				LogSettings();
			}
			catch (Exception e)
			{
				// An exception skips every registration after the failing one; handles pushed
				// before it stay on the stack and are still released by Dispose.
				_logger.Error($"Error on plugin initialization", e, $".ctor");
			}
		}

		/// <summary>
		/// True as soon as Dispose has started (state 1 or 2), not only after it has finished.
		/// </summary>
		private bool IsDisposed => Volatile.Read(ref disposeState) != 0;

		public void Dispose()
		{
			// Only the call that moves the state from 0 to 1 continues; repeated or concurrent
			// calls return at once.
			if (Interlocked.CompareExchange(ref disposeState, 1, 0) != 0)
				return;
			try
			{
				// Each step has its own try, so a failure in one still lets the remaining ones
				// run.
				try { orderCloseWatcher?.Dispose(); }
				catch (Exception ex) { _logger.Error("Error on dispose order close watcher", ex, nameof(Dispose)); }

				try { Storage.Dispose(); }
				catch (Exception ex) { _logger.Error("Error on dispose storage", ex, nameof(Dispose)); }

				while (disposables.Count > 0)
				{
					try { disposables.Pop().Dispose(); }
					catch (Exception ex) { _logger.Error("Error on dispose subscription", ex, nameof(Dispose)); }
				}
			}
			catch (Exception e)
			{
				_logger.Error($"Error on dispose", e, nameof(Dispose));
			}
			finally
			{
				// Runs in finally, so the state reaches 2 even if a step threw.
				Interlocked.Exchange(ref disposeState, 2);
			}
		}

		private static void LogSettings()
		{
			try
			{
				_logger.Info(
					$"Current settings: " +
					$"server: {Properties.Settings.Default.server}, " +
					$"api_key: {MaskSecret(Properties.Settings.Default.api_key)}, " +
					$"discount_type: {Properties.Settings.Default.discount_type}, " +
					$"campaignId: {Properties.Settings.Default.campaignId}, " +
					$"{nameof(Properties.Settings.Default.propertyId)}: {Properties.Settings.Default.propertyId}, " +
					$"kind: {Properties.Settings.Default.kind}, " +
					$"{nameof(Properties.Settings.Default.CandDiscount)}: {Properties.Settings.Default.CandDiscount}, " +
					$"{nameof(Properties.Settings.Default.CanAccrue)}: {Properties.Settings.Default.CanAccrue}, " +
					$"{nameof(Properties.Settings.Default.CanRedeem)}: {Properties.Settings.Default.CanRedeem}, " +
					$"{nameof(Properties.Settings.Default.HasActiveCampaign)}: {Properties.Settings.Default.HasActiveCampaign}",
					nameof(LogSettings));
			}
			catch (Exception e)
			{
				_logger.Error($"Error on log settings", e, nameof(LogSettings));
			}
		}

		/// <summary>
		/// Logs only whether a value is present: null or "" gives "&lt;empty&gt;", any other string
		/// gives "&lt;set&gt;".
		/// </summary>
		internal static string MaskSecret(string value)
			=> string.IsNullOrEmpty(value) ? "<empty>" : "<set>";

		/// <summary>
		/// Returns "" on success, otherwise a message text; the request is JSON carrying orderId
		/// and phone. Unlike the button flow, it takes the first card returned without offering a
		/// choice.
		/// </summary>
		private string ExternalCheckinRequest((string request, string host, int port, Guid userId) ctx)
		{
			try
			{
				_logger.Info($"Checkin request: {ctx.request}", nameof(ExternalCheckinRequest));

				// Validation replies come before any network call, so bad input never reaches
				// Lanronor.
				if (string.IsNullOrWhiteSpace(ctx.request))
					return "Пустой запрос.";

				CheckinRequest request;
				try { request = JsonConvert.DeserializeObject<CheckinRequest>(ctx.request); }
				catch (JsonException e)
				{
					_logger.Error("Error on deserialize checkin request", e, nameof(ExternalCheckinRequest));
					return $"Некорректный JSON: {e.Message}";
				}

				if (request == null)
					return "Не удалось разобрать запрос.";
				if (request.orderId == Guid.Empty)
					return "Не указан или неверный orderId.";
				if (string.IsNullOrWhiteSpace(request.phone))
					return "Не указан номер телефона.";

				// A non-empty error string from the lookup is passed straight back to the caller
				// as the reply.
				var response = Lanronor.GetClientByPhone(Properties.Settings.Default.campaignId, request.phone, out var error);
				if (!string.IsNullOrEmpty(error))
					return error;
				if (response?.cards.Count == 0)
					return "Пустой ответ при получении карты.";

				var card = response.cards.FirstOrDefault().card;

				Storage.AddData(new LanronorData { card = card, orderId = request.orderId });
				// Reads the entry back from Storage, so the later steps work on the stored record.
				var data = Storage.GetData(request.orderId);

				var order = PluginContext.Operations.GetOrderById(request.orderId);
				// The edit context is passed as the same tuple shape ShowClientInfo expects; its
				// second item is the operation service used for the discount.
				PluginContext.Operations.TryEditCurrentOrder((editCtx) =>
				{
					ShowClientInfo(editCtx, data);
					// ShowClientInfo may unbind the client and remove the entry, so the second
					// lookup stops a discount being added after an unbind.
					if (data.card.discount > 0 && Storage.GetData(request.orderId) != null)
					{
						// Percent of the full sum, rounded to cents: discount 10 on FullSum
						// 1234.50 gives 123.45.
						SetDiscount(Math.Round(data.card.discount * order.FullSum / 100, 2), order, editCtx.Item2, null);
					}
				});

				return "";
			}
			catch (Exception e)
			{
				_logger.Error("Error on external checkin request", e, nameof(ExternalCheckinRequest));
				return e.Message;
			}
		}

		/// <summary>
		/// On each move to the payment screen, sets the loyalty payment when the client chose to
		/// redeem, then reapplies the card discount.
		/// </summary>
		private void NavigatingToPaymentScreen((
			IOrder order,
			IPointOfSale pointOfSale,
			IOperationService operationService,
			IViewManager viewManager,
			INavigatingToPaymentScreenOperationContext operationContext) ctx)
		{
			_logger.InfoOrder($"NavigatingToPaymentScreen", ctx.order, nameof(NavigatingToPaymentScreen));
			try
			{
				var data = Storage.GetData(ctx.order.Id);
				_logger.InfoOrder($"Data is {(data == null ? "<NULL>" : JsonConvert.SerializeObject(data))}", ctx.order, nameof(NavigatingToPaymentScreen));
				if (data != null && data.redeem)
				{
					// Asks Lanronor how many bonuses can be spent against the order's ResultSum
					// for this card.
					var loyaltyRedeemResponse = Lanronor.Calculate(Properties.Settings.Default.campaignId, data.card.cardNumber, ctx.order.ResultSum, out var errorString);
					if (!string.IsNullOrEmpty(errorString))
					{
						PluginContext.Operations.AddErrorMessage(errorString, "Lanronor");
						// Returning here also skips the discount step below for this navigation.
						return;
					}

					// The payment is set to the whole available bonus, with an allowed range from
					// 0 up to that same amount.
					SetType(PaymentType, ctx.order.Id, loyaltyRedeemResponse.bonuses.availableBonus, 0,
						loyaltyRedeemResponse.bonuses.availableBonus, ctx.operationService);
				}
				// Called on every navigation; SetDiscount returns early when the same sum of the
				// same type is already on the order.
				if (data != null && data.card?.discount > 0)
				{
					SetDiscount(Math.Round(data.card.discount * ctx.order.FullSum / 100, 2), ctx.order, ctx.operationService, null);
				}
			}
			catch (Exception e)
			{
				_logger.ErrorOrder("Error on navigating to payment screen", ctx.order, e, nameof(NavigatingToPaymentScreen));
			}
		}

		/// <summary>
		/// Adds, changes or removes the order's payment item of the given type so it matches sum.
		/// Only the first existing item of that type is considered. With no existing item and a sum
		/// of 0, it submits nothing.
		/// </summary>
		public static void SetType(IPaymentType type, Guid orderId, decimal sum, decimal min, decimal max, IOperationService operations)
		{
			var order = PluginContext.Operations.GetOrderById(orderId);
			var session = operations.CreateEditSession();

			var alreadySetPaymentItem = order.Payments.FirstOrDefault(a => a.Type.Id == type.Id);
			if (alreadySetPaymentItem != null)
			{
				// A sum of 0 on an existing item deletes it rather than setting it to zero.
				if (sum == 0)
				{
					_logger.InfoOrder($"Delete payment type {alreadySetPaymentItem.Type.Name}", orderId, nameof(SetType));
					session.DeletePaymentItem(alreadySetPaymentItem, order);
				}
				else
				{
					_logger.InfoOrder($"Change payment type {alreadySetPaymentItem.Type.Name}", orderId, nameof(SetType));
					session.ChangePaymentItemSum(sum, min, max, alreadySetPaymentItem, order);
				}
				// Changes are submitted with credentials built from the user_pin setting.
				operations.SubmitChanges(session, CredentialsHelper.GetCredentials(Properties.Settings.Default.user_pin));
			}
			else if (sum != 0)
			{
				_logger.InfoOrder($"Add payment type {type.Name}", orderId, nameof(SetType));
				var paymentItem = session.AddPaymentItem(sum, null, type, order, null);
				// AddPaymentItem sets only the sum, so the min/max range is applied in a second
				// step.
				session.ChangePaymentItemSum(sum, min, max, paymentItem, order);
				operations.SubmitChanges(session, CredentialsHelper.GetCredentials(Properties.Settings.Default.user_pin));
			}
		}

		/// <summary>
		/// Accrues bonuses for a closed order with a bound card. Each guard logs why it skipped,
		/// and the accumulated flag blocks a second accrual for the same order.
		/// </summary>
		private void OnOrderClosed(object sender, Guid orderId)
		{
			try
			{
				var lanronorData = Storage.GetData(orderId);
				if (lanronorData == null)
				{
					_logger.InfoOrder(
						"Accumulation skipped: client is not bound to order",
						orderId, nameof(OnOrderClosed));
					return;
				}

				if (lanronorData.card == null || string.IsNullOrEmpty(lanronorData.card.cardNumber))
				{
					_logger.WarnOrder(
						"Accumulation skipped: card data is empty",
						orderId, nameof(OnOrderClosed));
					return;
				}

				if (lanronorData.accumulated)
				{
					_logger.InfoOrder(
						"Accumulation skipped: bonuses are already accumulated",
						orderId, nameof(OnOrderClosed));
					return;
				}

				// Cleared by InitLoyalty when the campaign request fails, and left off for kinds
				// that turn it off.
				if (!Properties.Settings.Default.CanAccrue)
				{
					_logger.InfoOrder(
						"Accumulation skipped: accumulation is disabled in settings",
						orderId, nameof(OnOrderClosed));
					return;
				}

				var order = PluginContext.Operations.GetOrderById(orderId);
				var lanronorPaymentTypeId = PaymentType?.Id;
				// Only the non-loyalty part earns bonuses: ResultSum 1000 with 300 paid by the
				// loyalty type gives 700. If PaymentType is null, nothing is subtracted.
				var accCharge = order.ResultSum - order.Payments
					.Where(p => lanronorPaymentTypeId.HasValue &&p.Type.Id == lanronorPaymentTypeId.Value)
					.Sum(p => p.Sum);
				// A zero or negative result, such as an order paid fully with bonuses, skips the
				// server call.
				if (accCharge <= 0)
				{
					_logger.InfoOrder(
						$"Accumulation skipped: accumulation sum {accCharge}",
						orderId, nameof(OnOrderClosed));
					return;
				}

				Lanronor.Accumulation(Properties.Settings.Default.campaignId,
					lanronorData.card.cardNumber, accCharge, out var errorString);
				if (!string.IsNullOrEmpty(errorString))
				{
					_logger.ErrorOrder($"Error on accumulate bonuses: " + errorString, orderId, nameof(OnOrderClosed));
					return;
				}

				// Update returns false when the entry is no longer in Storage, so the flag could
				// not be saved.
				if (Storage.Update(orderId, x => { x.accumulated = true; }))
					_logger.InfoOrder($"Bonuses accumulated, sum: {accCharge}", orderId, nameof(OnOrderClosed));
				else
					_logger.WarnOrder($"Bonuses accumulated, sum: {accCharge}, but order data was not found: repeat accumulation is possible", orderId, nameof(OnOrderClosed));
			}
			catch (Exception e)
			{
				_logger.ErrorOrder($"Error on handle order closed", orderId, e, nameof(OnOrderClosed));
			}
		}

		/// <summary>
		/// With a card already bound, shows the client card again so the operator can change the
		/// redeem choice or unbind. Otherwise it asks for a phone, card number, swipe or barcode,
		/// looks up the card, binds it and applies the discount.
		/// </summary>
		public static void LanronorLoyaltyButtonClick((IOrder order, IOperationService operationService, IViewManager viewManager) ctx)
		{
			_logger.InfoOrder("LanronorLoyaltyButtonClick", ctx.order, nameof(LanronorLoyaltyButtonClick));
			var data = Storage.GetData(ctx.order.Id);
			if (data != null)
			{
				ShowClientInfo(ctx, data);
				return;
			}

			var result = ctx.viewManager.ShowExtendedInputDialog(
				"TravelLine Loyalty",
				"",
				new ExtendedInputDialogSettings
				{
					NumericInputMode = NumericInputMode.NumericAndNumPad,
					TabTitleNumericString = "Номер карты",
					EnablePhone = true,
					TabTitlePhone = "Номер телефона",
					EnableCardSlider = true,
					TabTitleBarcode = "Сканирование карты",
					EnableBarcode = true,
				});
			// Null means the operator closed the dialog without input.
			if (result == null)
				return;
			_logger.InfoOrder($"Input dialog result: {JsonConvert.SerializeObject(result)}", ctx.order, nameof(LanronorLoyaltyButtonClick));

			Card card = null;

			if (result is PhoneInputDialogResult)
			{
				var phoneNumber = (result as PhoneInputDialogResult)?.PhoneNumber;
				var getClientByPhoneResponse = Lanronor.GetClientByPhone(Properties.Settings.Default.campaignId,
					phoneNumber, out var errorString);
				if (!string.IsNullOrEmpty(errorString))
				{
					ctx.viewManager.ShowErrorPopup(errorString);
					return;
				}
				if (getClientByPhoneResponse.cards.Count == 0)
				{
					ctx.viewManager.ShowErrorPopup("Не найдена карта по номеру телефона");
					return;
				}
				// Several cards on one phone: the operator picks one, and closing the chooser
				// aborts the binding.
				if (getClientByPhoneResponse.cards.Count > 1)
				{
					card = ctx.viewManager
						.ShowChooserPopup("Выберите карту",
							getClientByPhoneResponse.cards.Select(x => x.card).ToList(),
							x => x.cardNumber);
					if (card == null)
						return;
				}
				else
				{
					card = getClientByPhoneResponse.cards.FirstOrDefault().card;
				}
			}

			if (result is BarcodeInputDialogResult || result is CardInputDialogResult || result is StringInputDialogResult)
			{
				// Only one of these casts succeeds, giving the barcode text, the Track2 of a
				// swiped card, or the typed number.
				var cardNumber = (result as BarcodeInputDialogResult)?.Barcode ?? (result as CardInputDialogResult)?.Track2 ?? (result as StringInputDialogResult)?.Result;
				var getClientByCardResponse = Lanronor.GetClientByCard(Properties.Settings.Default.campaignId,
					cardNumber, out var errorString);
				if (!string.IsNullOrEmpty(errorString))
				{
					ctx.viewManager.ShowErrorPopup(errorString);
					return;
				}
				card = getClientByCardResponse.card;
			}

			// Another kind of input result, or a lookup that returned no card, binds nothing.
			if (card == null)
			{
				ctx.viewManager.ShowErrorPopup("Карта не найдена");
				return;
			}

			Storage.AddData(new LanronorData
			{
				card = card,
				orderId = ctx.order.Id,
			});
			// Reads the stored entry back so ShowClientInfo updates the record held in Storage.
			data = Storage.GetData(ctx.order.Id);
			ShowClientInfo(ctx, data);
			// The repeat lookup skips the discount if ShowClientInfo just removed the binding.
			if (data.card.discount > 0 && Storage.GetData(ctx.order.Id) != null)
			{
				SetDiscount(Math.Round(data.card.discount * ctx.order.FullSum / 100, 2), ctx.order, ctx.operationService, null);
			}
		}

		/// <summary>
		/// Shows the card details and records the operator's choice. Redeem (true) is offered only
		/// when redeeming is allowed and the balance is positive; accrue stores false. Unbind, or
		/// any answer that leaves the value null, removes the entry and clears the plugin's
		/// discount.
		/// </summary>
		static void ShowClientInfo((IOrder order, IOperationService operationService, IViewManager viewManager) ctx, LanronorData data)
		{
			var text = GetClientText(data);
			bool? answer = null;
			if (Properties.Settings.Default.CanRedeem && data.card.bonus > 0)
			{
				answer = ctx.viewManager.ShowYesNoCancelPopup("TravelLineLoyalty", text, "Списать", "Начислить", "Отвязать");
			}
			else
			{
				// The two-button dialog has no redeem option, so its first button maps to false
				// (accrue) and the second leaves answer null, which unbinds.
				if (ctx.viewManager.ShowYesNoPopup("TravelLineLoyalty", text, "Начислить", "Отвязать"))
				{
					answer = false;
				}
			}
			if (answer == null)
			{
				Storage.RemoveData(ctx.order.Id);
				ClearDiscount(ctx.operationService, ctx.order);
				return;
			}
			data.redeem = (bool)answer;
			// Stores the entry again with the updated redeem flag, which NavigatingToPaymentScreen
			// reads later.
			Storage.AddData(data);
		}

		/// <summary>
		/// Plain text for the client dialog: card number, holder, phone, level, bonus balance and
		/// discount percent.
		/// </summary>
		static string GetClientText(LanronorData data) =>
			$"Бонусная система\r\n" +
			$"Карта #{data.card.cardNumber}\r\n" +
			$"ФИО: {data.card.cardHolder}\r\n" +
			$"Телефон: {data.card.phone}\r\n" +
			$"Уровень: {data.card.level}\r\n" +
			$"Бонусный баланс: {data.card.bonus}\r\n" +
			$"Скидка: {data.card.discount}\r\n";

		/// <summary>
		/// Loops until the operator picks the second button. Each pass shows the current settings
		/// and lets the operator choose a property id from those loaded by InitLoyalty.
		/// </summary>
		void SetupLanronor((IViewManager viewManager, IReceiptPrinter) ctx)
		{
			while (ctx.viewManager.ShowYesNoPopup("TravelLineLoyalty", GetText(), "Настройка", "Отмена"))
			{
				var answ = ctx.viewManager.ShowChooserPopup("TravelLineLoyalty\r\n\r\nВыберите отель для данного терминала", properties.Select(x => x.ToString()).ToList());
				// -1 means nothing was chosen, so the settings are left as they were.
				if (answ != -1)
				{
					// Choosing a property marks the campaign active and saves the settings at
					// once.
					Properties.Settings.Default.propertyId = properties[answ];
					Properties.Settings.Default.HasActiveCampaign = true;
					Properties.Settings.Default.Save();
				}
			}
		}

		private string GetText()
		{
			// A propertyId of 0 is shown as not set, which matches the check InitLoyalty uses for
			// an unselected property.
			return $"{(Properties.Settings.Default.HasActiveCampaign ? "Настройка завершена" : "Плагин не настроен")}{Environment.NewLine}" +
				   $"API ключ: {MaskSecret(Properties.Settings.Default.api_key)}{Environment.NewLine}" +
				   $"PropertyId: {(Properties.Settings.Default.propertyId == 0 ? "Не задан" : Properties.Settings.Default.propertyId.ToString())}{Environment.NewLine}" +
				   $"Тип компании: {Properties.Settings.Default.kind}{Environment.NewLine}";
		}

		/// <summary>
		/// Loads campaigns from Lanronor and derives settings from the first one. On any error, all
		/// three capability flags are turned off. A campaign with exactly one property selects it
		/// automatically; otherwise the saved propertyId is kept.
		/// </summary>
		static void InitLoyalty()
		{
			try
			{
				_logger.Info("InitLoyalty", "InitLoyalty");
				var response = Lanronor.GetCampaigns(out var errorString);
				// An empty campaign list is treated as a failed request.
				if (string.IsNullOrEmpty(errorString) && response.campaigns.Count == 0)
					errorString = "нет кампаний лояльности";
				if (!string.IsNullOrEmpty(errorString))
				{
					PluginContext.Operations.AddErrorMessage("TravelLine: " + errorString, "TravelLine");
					Properties.Settings.Default.CandDiscount = false;
					Properties.Settings.Default.CanAccrue = false;
					Properties.Settings.Default.CanRedeem = false;
				}
				else
				{
					var campaign = response.campaigns.FirstOrDefault();
					properties = campaign.campaign.propertyIds;
					Properties.Settings.Default.propertyId = campaign.campaign.propertyIds.Count == 1 ? campaign.campaign.propertyIds[0] : Properties.Settings.Default.propertyId;
					Properties.Settings.Default.campaignId = campaign.campaign.campaignId;
					Properties.Settings.Default.kind = campaign.campaign.kind;
					// Kinds other than these two leave the three flags at whatever values were
					// saved before.
					switch (Properties.Settings.Default.kind)
					{
						case "StatusLevel":
							Properties.Settings.Default.CandDiscount = true;
							Properties.Settings.Default.CanAccrue = true;
							Properties.Settings.Default.CanRedeem = false;
							break;
						case "Bonus":
							Properties.Settings.Default.CandDiscount = false;
							Properties.Settings.Default.CanAccrue = true;
							Properties.Settings.Default.CanRedeem = true;
							break;
					}

					// Without a property the campaign is marked inactive and the operator is
					// warned to pick one in settings.
					if (Properties.Settings.Default.propertyId == 0)
					{
						PluginContext.Operations.AddWarningMessage("TravelLine: необходимо выбрать гостиницу в настройках", "TravelLine");
						Properties.Settings.Default.HasActiveCampaign = false;
					}
					else
					{
						Properties.Settings.Default.HasActiveCampaign = true;
					}
				}
				// Saves in both branches, so turned-off flags after a failure persist.
				Properties.Settings.Default.Save();
			}
			catch (Exception e)
			{
				_logger.Error($"Error on init loyalty", e, "InitLoyalty");
			}
		}

		/// <summary>
		/// Replaces the plugin's discount on the order with a flexible sum discount of
		/// discount_sum. It does nothing when discounts are disabled or the order is in Bill
		/// status. A sum of 0 clears the discount and adds none.
		/// </summary>
		public static void SetDiscount(decimal discount_sum, IOrder order, IOperationService os, List<(Guid, decimal)> itemsIdWithSum)
		{
			if (!Properties.Settings.Default.CandDiscount)
			{
				_logger.InfoOrder($"Discount cant be applied", order, nameof(SetDiscount));
				return;
			}

			_logger.InfoOrder($"Applied discounts: " + JsonConvert.SerializeObject(order.AppliedDiscounts,
				new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }), order, nameof(SetDiscount));

			// Only the first applied discount is compared: if it already has this type and the
			// same sum, such as 123.45 against 123.45, nothing changes.
			var alreadySetDiscount = order.AppliedDiscounts.FirstOrDefault();
			if (alreadySetDiscount != null && alreadySetDiscount.Discount.DiscountType.Id == DiscountType?.Id && alreadySetDiscount.DiscountSum == discount_sum)
			{
				_logger.InfoOrder($"Discount already applied", order, nameof(SetDiscount));
				return;
			}

			if (order.Status == OrderStatus.Bill)
				return;

			// The old discount is removed before the new one is added, so a changed sum replaces
			// it.
			ClearDiscount(os, order);

			_logger.InfoOrder($"SetDiscount sum: {discount_sum}", order, nameof(SetDiscount));
			_logger.InfoOrder($"DiscountType: {DiscountType?.Name}", order, nameof(SetDiscount));
			try
			{
				if (discount_sum > 0)
				{
					// The order is fetched again by id so the discount is added to its current
					// state rather than the instance passed in.
					os.AddFlexibleSumDiscount(discount_sum, DiscountType, PluginContext.Operations.GetOrderById(order.Id), CredentialsHelper.GetCredentials(Properties.Settings.Default.user_pin));
					if (itemsIdWithSum != null)
					{
						// When item sums are given, only those above zero are passed to the
						// selective discount.
						os.ChangeSelectiveDiscount(itemsIdWithSum.Where(x => x.Item2 > 0).ToList(), PluginContext.Operations.GetOrderById(order.Id), DiscountType, CredentialsHelper.GetCredentials(Properties.Settings.Default.user_pin));
					}
				}
			}
			catch (EntityUsingException e)
			{
				_logger.ErrorOrder($"Entity is in use", order, e, nameof(SetDiscount));
			}
			catch (Exception e)
			{
				_logger.ErrorOrder($"Error on set discount", order, e, nameof(SetDiscount));
			}
		}

		/// <summary>
		/// Removes the plugin's discount type from the order; orders in Bill or Closed status are
		/// left untouched.
		/// </summary>
		internal static void ClearDiscount(IOperationService os, IOrder order)
		{
			try
			{
				// The caller's order object can be out of date after earlier edits, so the current
				// one is loaded by id.
				order = PluginContext.Operations.GetOrderById(order.Id);
				if (order.Status == OrderStatus.Bill || order.Status == OrderStatus.Closed)
					return;

				_logger.InfoOrder("ClearDiscount", order, nameof(ClearDiscount));
				// Only the first applied discount of the configured type is deleted.
				if (order.AppliedDiscounts.FirstOrDefault(a => a.Discount.DiscountType.Id == DiscountType.Id)?.Discount != null)
				{
					os.DeleteDiscount(order.AppliedDiscounts.FirstOrDefault(a => a.Discount.DiscountType.Id == DiscountType.Id)?.Discount,
						PluginContext.Operations.GetOrderById(order.Id), CredentialsHelper.GetCredentials(Properties.Settings.Default.user_pin));
				}
			}
			catch (Exception e)
			{
				_logger.ErrorOrder("Error on clear discount", order, e, nameof(ClearDiscount));
			}
		}
	}
}
