/*
 * Pays part of an order with loyalty bonuses for a card kept per order in ZenvoRia.Storage.
 * CollectData makes sure card data exists, showing the loyalty form if it does not. It then asks
 * Lanronor.Calculate for the order total and keeps the response as rollback data. Pay redeems the
 * sum under the host transaction id. OnPaymentAdded reads the saved response back and resets the
 * payment item sum to the available bonus. A non-empty tlToken from either Lanronor call becomes a
 * PaymentActionFailedException; returns are refused.
 */
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZenvoRia.Properties;
using Newtonsoft.Json;

namespace Resto.Front.Api.ZenvoRia
{
    public class LanronorPaymentProcessor : IPaymentProcessor
    {

        public string PaymentSystemKey => "LanronorLoyalty";
        public string PaymentSystemName => "LanronorLoyalty";
        /// <summary>
        /// Returning false turns down the silent path for this payment type, which matches
        /// PaySilently throwing NotImplementedException.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {            
            return false;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

            LanronorData storage = ZenvoRia.Storage.GetData(orderId);

            IOrder order = PluginContext.Operations.GetOrderById(orderId);

            // With no card data yet, the form is shown and storage is read again. If it is still
            // null, the cashier left the form unfilled and the payment is cancelled.
            if (storage == null)
            {
                //Пытаемся показать форму.
                ZenvoRia.LanronorLoyaltyButtonClick((order, PluginContext.Operations, viewManager));
                storage = ZenvoRia.Storage.GetData(orderId);
                //Если форма не заполнена, то платеж не может быть осуществлен
                if (storage == null) throw new PaymentActionCancelledException();
            }
    
            // This check comes after the form, so the form can appear even when redeeming is
            // switched off in settings. With CanRedeem false, the payment is cancelled even though
            // card data now exists.
            if (!Settings.Default.CanRedeem) throw new PaymentActionCancelledException();
            storage.redeem = true;
            
            // The calculation uses the whole order ResultSum, not the amount being paid. Any
            // non-empty tlToken is treated as an error text and aborts the payment.
            CalcResponse response = Lanronor.Calculate(Settings.Default.campaignId, storage.card.cardNumber, order.ResultSum, out string tlToken);
            if (!String.IsNullOrEmpty(tlToken))
            {
                throw new PaymentActionFailedException(tlToken, false);
            }

            // OnPaymentAdded reads this saved response to learn the bonus amount. If nothing is
            // set here, it has no response to read.
            context.SetRollbackData(response);

        }

        /// <summary>
        /// Does nothing, so no Lanronor call undoes a redeem made in Pay.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }
        
        //в storage должны быть нужные значения из платежа (CollectData уже выполнился)
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Card data must still be in storage; without it the added payment is cancelled.
            if (ZenvoRia.Storage.GetData(order.Id) == null) throw new PaymentActionCancelledException();

            CalcResponse calcResponse = context.GetRollbackData<CalcResponse>();

            //Тут транзакция уже точно прошла и платеж автоматически дополнился
            //нужно изменить сумму

            operationService.ChangePaymentItemSum(
                (decimal)calcResponse.bonuses.availableBonus,
                0,
                (decimal)calcResponse.bonuses.availableBonus,
                paymentItem,
                order,
                operationService.AuthenticateByPin(Settings.Default.user_pin)
            );
        }

        //В данном событии отменить ничего не получится, так как транзакция уже отменена - можно только посылать данные об отмене
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        /// <summary>
        /// Returning false means preliminary edits get no handling here.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

            var item = ZenvoRia.Storage.GetData(order.Id);
            if(item == null) throw new PaymentActionCancelledException();

            // The host transaction id, as a string, identifies the redeem for Lanronor; sum is the
            // amount passed to the call.
            Lanronor.Redeem(Settings.Default.campaignId, transactionId.ToString(), item.card.cardNumber, sum, out string tlToken);

            if (!String.IsNullOrEmpty(tlToken))
            {
                throw new PaymentActionFailedException(tlToken, false);
            }
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotImplementedException();
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Returns through this payment type are always refused with a fixed message.
            throw new PaymentActionFailedException("Возврат не реализован", false);
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new PaymentActionFailedException("Возврат не реализован", false);
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            // A return without an order is not supported and throws.
            throw new NotImplementedException();
        }
    }

}
