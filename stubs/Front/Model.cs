// Stand-in POS front: the in-memory orders, catalogue entries, users, edit sessions and
// notifications that it hands to the plugin through the SDK stand-in's interfaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace FrontStandIn
{
    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public decimal FullSum { get; set; }
        public decimal ResultSum => FullSum - Discounts.Sum(d => d.DiscountSum);
        public List<PaymentItem> PaymentItems { get; } = new List<PaymentItem>();
        public List<DiscountItem> Discounts { get; } = new List<DiscountItem>();
        IReadOnlyList<IPaymentItem> IOrder.Payments => PaymentItems;
        IReadOnlyList<IDiscountItem> IOrder.AppliedDiscounts => Discounts;
    }

    /// <summary>A payment type or a discount type of the catalogue.</summary>
    public class CatalogueItem : IPaymentType, IDiscountType
    {
        public CatalogueItem(string name, string paymentSystemKey = null)
        {
            Name = name;
            PaymentSystemKey = paymentSystemKey;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public string PaymentSystemKey { get; }
    }

    public class PaymentItem : IPaymentItem
    {
        public PaymentItem(IPaymentType type, decimal sum)
        {
            Type = type;
            Sum = sum;
        }

        public IPaymentType Type { get; }
        public decimal Sum { get; set; }
        public Guid TransactionId { get; set; }
        /// <summary>Kept with the item from CollectData to Pay and refund.</summary>
        public PaymentDataContext Context { get; } = new PaymentDataContext();
    }

    public class Discount : IDiscount
    {
        public IDiscountType DiscountType { get; set; }
    }

    public class DiscountItem : IDiscountItem
    {
        public IDiscount Discount { get; set; }
        public decimal DiscountSum { get; set; }
    }

    public class PaymentDataContext : IPaymentDataContext
    {
        private object rollbackData;

        public void SetRollbackData<T>(T data) => rollbackData = data;

        public T GetRollbackData<T>() => rollbackData is T data ? data : default(T);
    }

    public class User : IUser
    {
        public string Pin { get; set; }
    }

    public class Credentials : ICredentials
    {
    }

    public class PointOfSale : IPointOfSale, IReceiptPrinter, INavigatingToPaymentScreenOperationContext
    {
    }

    /// <summary>Records changes that SubmitChanges applies.</summary>
    public class EditSession : IEditSession
    {
        public List<(Guid orderId, Action<Order> change)> Changes { get; } = new List<(Guid, Action<Order>)>();

        public IPaymentItemStub AddPaymentItem(decimal sum, object additionalData, IPaymentType paymentType, IOrder order, IPointOfSale pointOfSale)
        {
            var item = new PaymentItem(paymentType, sum);
            Changes.Add((order.Id, o => o.PaymentItems.Add(item)));
            return item;
        }

        public void ChangePaymentItemSum(decimal sum, decimal minSum, decimal maxSum, IPaymentItemStub paymentItem, IOrder order)
        {
            Changes.Add((order.Id, o => ((PaymentItem)paymentItem).Sum = sum));
        }

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order)
        {
            Changes.Add((order.Id, o => o.PaymentItems.Remove((PaymentItem)paymentItem)));
        }
    }

    public class Observable<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();

        public IDisposable Subscribe(IObserver<T> observer) => Registration.Add(observers, observer);

        public void Fire(T value)
        {
            foreach (var observer in observers.ToList())
                observer.OnNext(value);
        }
    }

    /// <summary>What a Register or Add call returns: disposing it takes the entry out again.</summary>
    public sealed class Registration : IDisposable
    {
        private readonly Action remove;

        private Registration(Action remove)
        {
            this.remove = remove;
        }

        public static IDisposable Add<T>(List<T> list, T item)
        {
            list.Add(item);
            return new Registration(() => list.Remove(item));
        }

        public void Dispose() => remove();
    }

    /// <summary>The plugin's log, written to a file in the data directory.</summary>
    public class FileLog : ILog
    {
        private readonly string path;

        public FileLog(string path)
        {
            this.path = path;
        }

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        public void Error(string message, Exception exception) => Write("ERROR", message + " " + exception);

        private void Write(string level, string message)
        {
            lock (this)
                File.AppendAllText(path, $"{DateTime.Now:HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
        }
    }
}
