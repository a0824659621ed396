// Stand-in POS front: the services behind PluginContext, kept in memory, and the typed commands
// that stand for the host's events (README). It creates the real plugin and disposes it on quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace FrontStandIn
{
    public class Front : IOperationService, INotificationService, IIntegrationService
    {
        private readonly string dataDirectory;
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly ConsoleViewManager viewManager;
        private readonly PointOfSale pointOfSale = new PointOfSale();
        private readonly List<CatalogueItem> paymentTypes = new List<CatalogueItem>
        {
            new CatalogueItem("Cash"),
            new CatalogueItem("LanronorLoyalty", "LanronorLoyalty"),
        };
        private readonly List<CatalogueItem> discountTypes = new List<CatalogueItem> { new CatalogueItem("MOP") };
        private readonly List<(string caption, Action<(IViewManager, IReceiptPrinter)> press)> menuButtons = new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();
        private readonly List<(string caption, Action<(IOrder, IOperationService, IViewManager)> press)> orderButtons = new List<(string, Action<(IOrder, IOperationService, IViewManager)>)>();
        private readonly List<IPaymentProcessor> paymentSystems = new List<IPaymentProcessor>();
        private readonly List<(string name, Func<string, object> call)> externalOperations = new List<(string, Func<string, object>)>();
        private readonly Observable<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)> navigatingToPaymentScreen =
            new Observable<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();
        private readonly Observable<EntityChangedEventArgs<IOrder>> orderChanged = new Observable<EntityChangedEventArgs<IOrder>>();

        public Front(string dataDirectory, TextReader input, TextWriter output)
        {
            this.dataDirectory = Path.GetFullPath(dataDirectory);
            this.input = input;
            this.output = output;
            viewManager = new ConsoleViewManager(input, output);
            Directory.CreateDirectory(this.dataDirectory);
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
            PluginContext.Log = new FileLog(Path.Combine(this.dataDirectory, "plugin.log"));
        }

        public User User { get; } = new User { Pin = "12344321" };
        public IFrontPlugin Plugin { get; private set; }
        public List<Order> Orders { get; } = new List<Order>();
        public Order CurrentOrder { get; private set; }
        public int Registrations => menuButtons.Count + orderButtons.Count + paymentSystems.Count + externalOperations.Count;

        public void Start()
        {
            Plugin = new Resto.Front.Api.ZenvoRia.ZenvoRia();
        }

        /// <summary>Reads commands until quit or the end of input, then unloads the plugin.</summary>
        public void Run()
        {
            output.WriteLine("Команды: order SUM, show, menu, button, payscreen, pay TYPE, close, refund [SUM], checkin JSON, quit");
            string line;
            while ((line = input.ReadLine()) != null)
            {
                try
                {
                    if (!Execute(line.Trim()))
                        break;
                }
                catch (Exception e)
                {
                    output.WriteLine("Ошибка: " + e.Message);
                }
            }
            Plugin.Dispose();
        }

        public bool Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "order":
                    CurrentOrder = new Order { Number = Orders.Count + 1, FullSum = decimal.Parse(argument, CultureInfo.InvariantCulture) };
                    Orders.Add(CurrentOrder);
                    orderChanged.Fire(new EntityChangedEventArgs<IOrder>(CurrentOrder, EntityEventType.Added));
                    Show();
                    break;
                case "show":
                    Show();
                    break;
                case "menu":
                    menuButtons.First().press((viewManager, pointOfSale));
                    break;
                case "button":
                    orderButtons.First().press((CurrentOrder, this, viewManager));
                    break;
                case "payscreen":
                    navigatingToPaymentScreen.Fire((CurrentOrder, pointOfSale, this, viewManager, pointOfSale));
                    break;
                case "pay":
                    AddPayment(paymentTypes.First(t => t.Name == argument));
                    break;
                case "close":
                    Close();
                    break;
                case "refund":
                    Refund(argument);
                    break;
                case "checkin":
                    output.WriteLine($"Ответ: \"{externalOperations.First(o => o.name == "LanronorLoyalty/Checkin").call(argument)}\"");
                    break;
                case "quit":
                    return false;
                default:
                    output.WriteLine("Неизвестная команда: " + line);
                    break;
            }
            return true;
        }

        private void Show()
        {
            var order = CurrentOrder;
            output.WriteLine($"Заказ #{order.Number} {order.Id} {order.Status}: FullSum {order.FullSum}, ResultSum {order.ResultSum}");
            foreach (var discount in order.Discounts)
                output.WriteLine($"  скидка {discount.Discount.DiscountType.Name}: {discount.DiscountSum}");
            foreach (var payment in order.PaymentItems)
                output.WriteLine($"  оплата {payment.Type.Name}: {payment.Sum}");
        }

        private IPaymentProcessor PaymentSystemOf(IPaymentType type)
        {
            var key = paymentTypes.First(t => t.Id == type.Id).PaymentSystemKey;
            return paymentSystems.FirstOrDefault(p => p.PaymentSystemKey == key);
        }

        private void AddPayment(CatalogueItem type)
        {
            var order = CurrentOrder;
            var item = new PaymentItem(type, Math.Max(0, order.ResultSum - order.PaymentItems.Sum(p => p.Sum)));
            var paymentSystem = PaymentSystemOf(type);
            try
            {
                paymentSystem?.CollectData(order.Id, type.Id, User, pointOfSale, viewManager, item.Context);
                order.PaymentItems.Add(item);
                Changed(order);
                paymentSystem?.OnPaymentAdded(order, item, User, this, pointOfSale, viewManager, item.Context);
                Show();
            }
            catch (Exception e) when (e is PaymentActionCancelledException || e is PaymentActionFailedException)
            {
                output.WriteLine("Оплата не добавлена: " + e.Message);
                if (order.PaymentItems.Remove(item))
                    Changed(order);
            }
        }

        private void Close()
        {
            var order = CurrentOrder;
            // A payment is paid once; closing a closed order again only repeats its status change.
            foreach (var item in order.PaymentItems.Where(p => p.TransactionId == Guid.Empty))
            {
                try
                {
                    var transactionId = Guid.NewGuid();
                    PaymentSystemOf(item.Type)?.Pay(item.Sum, order, item, transactionId, pointOfSale, User, this, pointOfSale, viewManager, item.Context);
                    item.TransactionId = transactionId;
                }
                catch (Exception e) when (e is PaymentActionCancelledException || e is PaymentActionFailedException)
                {
                    output.WriteLine("Заказ не закрыт: " + e.Message);
                    return;
                }
            }
            order.Status = OrderStatus.Closed;
            Changed(order);
            Show();
        }

        private void Refund(string sum)
        {
            try
            {
                if (sum == "")
                {
                    foreach (var item in CurrentOrder.PaymentItems.Where(p => PaymentSystemOf(p.Type) != null))
                        PaymentSystemOf(item.Type).ReturnPayment(item.Sum, CurrentOrder.Id, item.Type.Id, item.TransactionId, pointOfSale, User, pointOfSale, viewManager, item.Context);
                }
                else
                {
                    var type = paymentTypes.First(t => PaymentSystemOf(t) != null);
                    PaymentSystemOf(type).ReturnPaymentWithoutOrder(decimal.Parse(sum, CultureInfo.InvariantCulture), null, type.Id, pointOfSale, User, pointOfSale, viewManager);
                }
                output.WriteLine("Возврат выполнен");
            }
            catch (Exception e) when (e is PaymentActionCancelledException || e is PaymentActionFailedException)
            {
                output.WriteLine("Возврат не выполнен: " + e.Message);
            }
        }

        private Order OrderOf(Guid orderId) => Orders.First(o => o.Id == orderId);

        private void Changed(Order order)
        {
            orderChanged.Fire(new EntityChangedEventArgs<IOrder>(order, EntityEventType.Updated));
        }

        public IObservable<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen => navigatingToPaymentScreen;

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => orderChanged;

        public string GetDataStorageDirectoryPath() => dataDirectory;

        public IEnumerable<IPaymentType> GetActivePaymentTypes(string paymentSystemKey) => paymentTypes.Where(t => t.PaymentSystemKey == paymentSystemKey);

        public IEnumerable<IDiscountType> GetDiscountTypes() => discountTypes;

        public IOrder GetOrderById(Guid orderId) => OrderOf(orderId);

        public bool TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> edit)
        {
            if (CurrentOrder == null || CurrentOrder.Status == OrderStatus.Closed)
                return false;
            edit((CurrentOrder, this, viewManager));
            return true;
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback)
            => Registration.Add(menuButtons, (caption, callback));

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback)
            => Registration.Add(orderButtons, (caption, callback));

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor) => Registration.Add(paymentSystems, paymentProcessor);

        public IDisposable RegisterExternalOperation<TRequest, TResponse>(string serviceName, string operationName, Func<(TRequest request, string host, int port, Guid userId), TResponse> handler)
            => Registration.Add(externalOperations, ($"{serviceName}/{operationName}", request => (object)handler(((TRequest)(object)request, "localhost", 0, Guid.Empty))));

        public void AddErrorMessage(string message, string source) => output.WriteLine($"[{source}] Ошибка: {message}");

        public void AddWarningMessage(string message, string source) => output.WriteLine($"[{source}] Предупреждение: {message}");

        public IEditSession CreateEditSession() => new EditSession();

        public void SubmitChanges(IEditSession session, ICredentials credentials)
        {
            foreach (var (orderId, change) in ((EditSession)session).Changes)
            {
                var order = OrderOf(orderId);
                change(order);
                Changed(order);
            }
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            if (pin != User.Pin)
                throw new UnauthorizedAccessException("Неверный PIN");
            return new Credentials();
        }

        public ICredentials AuthenticateByUser(IUser user, Guid requestId)
        {
            if (user != User)
                throw new UnauthorizedAccessException("Неизвестный пользователь");
            return new Credentials();
        }

        public void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order, ICredentials credentials)
        {
            OrderOf(order.Id).Discounts.Add(new DiscountItem { Discount = new Discount { DiscountType = discountType }, DiscountSum = sum });
            Changed(OrderOf(order.Id));
        }

        public void DeleteDiscount(IDiscount discount, IOrder order, ICredentials credentials)
        {
            OrderOf(order.Id).Discounts.RemoveAll(d => d.Discount == discount);
            Changed(OrderOf(order.Id));
        }

        /// <summary>Every caller in the plugin passes no items, so nothing reaches this.</summary>
        public void ChangeSelectiveDiscount(List<(Guid, decimal)> itemsWithSum, IOrder order, IDiscountType discountType, ICredentials credentials)
        {
            throw new NotSupportedException();
        }

        public void ChangePaymentItemSum(decimal sum, decimal minSum, decimal maxSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            ((PaymentItem)paymentItem).Sum = sum;
            Changed(OrderOf(order.Id));
        }
    }
}
