using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Plugins.Common.Helpers;
using Resto.Front.Api.Plugins.Common.Logger;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZenvoRia.Properties;
using System;

namespace Resto.Front.Api.ZenvoRia
{
    /// <summary>
    /// Lets part of an order be paid with loyalty bonuses. The order's card data comes from
    /// ZenvoRia.Storage. The calculated bonus is passed from CollectData to
    /// OnPaymentAdded through the payment context's rollback data.
    /// </summary>
    public class LanronorPaymentProcessor : IPaymentProcessor
    {


        private static readonly PluginLogger _logger =
            new PluginLogger(nameof(LanronorPaymentProcessor));

        /// <summary>
        /// Идентифицирует кредитную систему 
        /// </summary>
        /// <remarks>
        /// По этому значению кредитная система для конкретного заказа определяется но PaymentExternalData.PaymentProcessorKey 
        /// </remarks>
        public string PaymentSystemKey => "LanronorLoyalty";


        /// <summary>
        /// Название кредитной системы
        /// </summary>
        public string PaymentSystemName => "LanronorLoyalty";

        /// <summary>
        /// Кредитная система может оплачивать платежи за счёт клиента (без его вмешательства)
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Тип оплаты</param>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Silent payment is never offered, which matches PaySilently throwing
            // NotSupportedException; every payment goes through CollectData and Pay with a view
            // manager.
            return false;
        }


        /// <summary>
        /// Сбор данных для осуществления платежа
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Тип оплаты</param>
        /// <param name="cashier">Сотрудник фронта</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="viewManager">Менеджер пользовательских диалогов</param>
        /// <param name="context">Контекст</param>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.InfoOrder($"CollectData", orderId, nameof(CollectData));

            try
            {
                // There is no stored data when no card has been attached to the order yet.
                LanronorData data = ZenvoRia.Storage.GetData(orderId);
                IOrder order = PluginContext.Operations.GetOrderById(orderId);

                if (data == null)
                {
                    // When nothing is stored, LanronorLoyaltyButtonClick runs for the order and
                    // storage is read again. The payment continues only if that call stored data
                    // for this order; otherwise it is cancelled rather than failed.
                    ZenvoRia.LanronorLoyaltyButtonClick((order, PluginContext.Operations, viewManager));
                    data = ZenvoRia.Storage.GetData(orderId);
                    if (data == null)
                    {
                        throw new PaymentActionCancelledException();
                    }
                }

                // This check comes after the card lookup, so with redeeming switched off the
                // cashier still passes the card step before the payment is cancelled.
                if (!Settings.Default.CanRedeem)
                {
                    throw new PaymentActionCancelledException();
                }

                data.redeem = true;

                // Availability is calculated against the order's whole ResultSum, not against this
                // payment item.
                var response = Lanronor.Calculate(Settings.Default.campaignId, data.card.cardNumber, order.ResultSum, out string error);
                // Any non-empty error text counts as failure, whatever the response holds. The
                // text becomes the failure message.
                if (!string.IsNullOrEmpty(error))
                {
                    throw new PaymentActionFailedException(error, false);
                }

                // OnPaymentAdded reads this back with GetRollbackData<CalcResponse>, so the stored
                // type and the read type must stay the same.
                context.SetRollbackData(response);
            }
            catch (PaymentActionCancelledException ex)
            {
                _logger.ErrorOrder($"Collect data cancelled", orderId, ex, nameof(CollectData));
                // A bare throw keeps the original exception type and stack. The front needs
                // cancellation and failure to stay distinct.
                throw;
            }
            catch (PaymentActionFailedException ex)
            {
                _logger.ErrorOrder($"Collect data failed", orderId, ex, nameof(CollectData));
                throw;
            }
            catch (Exception ex)
            {
                _logger.ErrorOrder($"Unexpected error on collect data", orderId, ex, nameof(CollectData));
                throw;
            }
        }


        /// <summary>
        /// Отмена платежа в случае разрыва связи во время выполнения
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Тип полаты</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка продаж, на которой была проведена транзакция</param>
        /// <param name="cashier">Сотрудник фронта</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="viewManager">Менеджер пользовательских диалогов</param>
        /// <param name="context">Контекст</param>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // This only logs. The loyalty service is not called, so bonuses redeemed in Pay stay
            // redeemed, as the refund warning states.
            _logger.InfoOrder($"EmergencyCancelPayment on sum {sum}", orderId, nameof(EmergencyCancelPayment));
        }

        /// <summary>
        /// Тихая отмена платежа в случае разрыва связи во время выполнения
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Тип полаты</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка продаж, на которой была проведена транзакция</param>
        /// <param name="cashier">Сотрудник фронта</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="context">Контекст</param>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.InfoOrder($"EmergencyCancelPaymentSilently on sum {sum}", orderId, nameof(EmergencyCancelPaymentSilently));
        }


        /// <summary>
        /// Обработка добавления платежа
        /// </summary>
        /// <param name="order">Текущий заказ</param>
        /// <param name="paymentItem">Оплата</param>
        /// <param name="operationService">Cервис для операций на фронте</param>
        /// <param name="cashier">Текущий пользователь</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="viewManager">Менеджер открытия пользовательских окон</param>
        /// <param name="context">Контекст</param>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.InfoOrder($"OnPaymentAdded", order, nameof(OnPaymentAdded));

            try
            {
                // Without stored card data for the order, the added payment is cancelled.
                LanronorData data = ZenvoRia.Storage.GetData(order.Id);
                if (data == null)
                {
                    throw new PaymentActionCancelledException();
                }

                // This is the response stored by CollectData. If bonuses is null, the next line
                // throws, and the general catch logs it and rethrows.
                CalcResponse response = context.GetRollbackData<CalcResponse>();

                // The payment sum is set by the loyalty service, not typed by the cashier.
                operationService.ChangePaymentItemSum(response.bonuses.availableBonus, 0, response.bonuses.availableBonus, paymentItem, order, CredentialsHelper.GetCredentials(Settings.Default.user_pin));
            }
            catch (PaymentActionCancelledException ex)
            {
                _logger.ErrorOrder($"On payment added cancelled", order, ex, nameof(OnPaymentAdded));
                throw;
            }
            catch (Exception ex)
            {
                _logger.ErrorOrder($"Error on payment added", order, ex, nameof(OnPaymentAdded));
                throw;
            }
        }


        /// <summary>
        /// Обработка удаления платежа до его фактического исполнения
        /// </summary>
        /// <param name="order">Текущий заказ</param>
        /// <param name="paymentItem">Оплата</param>
        /// <param name="operationService">Cервис для операций на фронте</param>
        /// <param name="cashier">Текущий пользователь</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="viewManager">Менеджер открытия пользовательских окон</param>
        /// <param name="context">Контекст</param>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Only logs. No loyalty call is needed because nothing is redeemed before Pay.
            _logger.InfoOrder($"OnPaymentDeleting", order, nameof(OnPaymentDeleting));
        }


        /// <summary>
        /// Обработка редактирования оплаты до ее исполнения (редактирования)
        /// </summary>
        /// <param name="order">Текущий заказ</param>
        /// <param name="paymentItem">Оплата</param>
        /// <param name="cashier">Текущий пользователь</param>
        /// <param name="operationService">Cервис для операций на фронте</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="viewManager">Менеджер открытия пользовательских окон</param>
        /// <param name="context">Контекст</param>
        /// <returns>
        /// Нужно ли при этом рассчитать сумму оплаты
        /// true - система сама рассчитает сумму оплаты
        /// false - оплаты рассчитывается в платежном процессоре
        /// </returns>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.InfoOrder($"OnPreliminaryPaymentEditing", order, nameof(OnPreliminaryPaymentEditing));
            // False tells the front not to recalculate the sum, so the amount set in
            // OnPaymentAdded is kept.
            return false;
        }


        /// <summary>
        /// Произвести оплату картой
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Оплата</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка продаж, на кототой была проведена транзакция</param>
        /// <param name="cashier">Сотрудник фронта</param>
        /// <param name="operationService">Cервис для операций на фронте</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="viewManager">Менеджер пользовательских диалогов</param>
        /// <param name="context">Контекст</param>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.InfoOrder($"Pay on sum {sum}", order, nameof(Pay));

            try
            {
                LanronorData data = ZenvoRia.Storage.GetData(order.Id);
                if (data == null)
                {
                    // Pay without stored card data is cancelled and never reaches the loyalty
                    // service.
                    throw new PaymentActionCancelledException();
                }

                // The front's transactionId is the redeem reference. The amount redeemed is the
                // sum passed to Pay, not the value calculated in CollectData.
                Lanronor.Redeem(Settings.Default.campaignId, transactionId.ToString(), data.card.cardNumber, sum, out string error);
                if (!string.IsNullOrEmpty(error))
                {
                    throw new PaymentActionFailedException(error, false);
                }
            }
            catch (PaymentActionCancelledException ex)
            {
                _logger.ErrorOrder($"Pay cancelled", order, ex, nameof(Pay));
                throw;
            }
            catch (PaymentActionFailedException ex)
            {
                _logger.ErrorOrder($"Pay failed", order, ex, nameof(Pay));
                throw;
            }
            catch (Exception ex)
            {
                _logger.ErrorOrder($"Unexpected error on pay", order, ex, nameof(Pay));
                throw;
            }
        }


        /// <summary>
        /// Тихая оплата картой 
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Оплата</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка продаж, на кототой была проведена транзакция</param>
        /// <param name="cashier">Сотрудник фронта</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="context">Контекст</param>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.InfoOrder($"PaySilently on sum {sum}", order, nameof(PaySilently));
            // CanPaySilently returns false, so this path is refused outright.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Отмена платежа из истории заказов
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Идентификатор оплаты</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка продаж, на которой была проведена транзакция</param>
        /// <param name="cashier">Сотрудник фронта</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="viewManager">Менеджер пользовательских диалогов</param>
        /// <param name="context">Контекст</param>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // A refund only asks for confirmation and never calls the loyalty service, so redeemed
            // bonuses stay spent. Declining cancels the refund.
            if (!viewManager.ShowYesNoPopup("Lanronor", "Внимание! При возврате списанные бонусы не будут возвращены!", "Продолжить", "Отмена"))
            {
                throw new PaymentActionCancelledException("Возврат отменен", false);
            }
        }


        /// <summary>
        /// Тихая отмена платежа из истории заказов
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Идентификатор оплаты</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка продаж, на котоолой была транзакция</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="context">Контекст</param>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {

        }


        /// <summary>
        /// Отмена платежа без привязки к заказу
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Идентификатор оплаты</param>
        /// <param name="pointOfSale">Точка продаж, на которой была проведена транзакция</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Модуль печати</param>
        /// <param name="viewManager">Менеджер пользовательских диалогов</param>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            // Same confirmation as ReturnPayment, for refunds not tied to an order.
            if (!viewManager.ShowYesNoPopup("Lanronor", "Внимание! При возврате списанные бонусы не будут возвращены!", "Продолжить", "Отмена"))
            {
                throw new PaymentActionCancelledException("Возврат отменен", false);
            }
        }
    }
}
