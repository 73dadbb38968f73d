// Stand-in for iikoFront: an in-memory operation service that the plug-in registers in and works through,
// and the cashier's actions that make iikoFront call the plug-in's processors and button.
using Plugin.App.Processors;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace FrontHost.InMemory;

public class FrontOperations : IOperationService
{
    private readonly object _sync = new();
    private readonly TextWriter _output;
    private readonly IViewManager _viewManager;
    private readonly List<Order> _orders = [];
    private readonly Dictionary<string, IPaymentProcessor> _paymentProcessors = [];
    private readonly List<IChequeTaskProcessor> _chequeTaskProcessors = [];
    private readonly List<Action<(IOrder order, IOperationService os, IViewManager vm)>> _buttons = [];
    private readonly Printer _printer = new();
    private readonly Restaurant _restaurant = new("Front Host Restaurant", "1 Main Street");

    public FrontOperations(TextReader input, TextWriter output)
    {
        _output = output;
        _viewManager = new ViewManager(input, output);
        var tip = new PaymentType("Dejavoo Tip", PaymentTypeKind.External, DejavooTipPaymentProcessor.SystemKey);
        var tax = new PaymentType("Dejavoo Tax", PaymentTypeKind.External, DejavooTaxPaymentProcessor.SystemKey);
        PaymentTypes = [new PaymentType("Dejavoo Card", PaymentTypeKind.External, DejavooCardPaymentProcessor.SystemKey), tip, tax];
        DonationTypes = [new DonationType("Tips", tip), new DonationType("Tax", tax)];
    }

    public List<PaymentType> PaymentTypes { get; }

    public List<DonationType> DonationTypes { get; }

    #region Cashier

    public Order AddOrder(int number, decimal sum, bool delivery)
    {
        var order = delivery ? new DeliveryOrder(number, sum) : new Order(number, sum);
        lock (_sync)
            _orders.Add(order);
        return order;
    }

    public Order FindOrder(int number)
    {
        lock (_sync)
            return _orders.FirstOrDefault(order => order.Number == number) ?? throw new EntityNotFoundException($"Order {number} not found");
    }

    /// <summary>Adds a payment as a cashier does: CollectData, then Pay; a failed payment is dropped.</summary>
    public PaymentItem Pay(int number, string kind, decimal sum)
    {
        var order = FindOrder(number);
        var type = PaymentTypes.First(item => item.Name.Equals("Dejavoo " + kind, StringComparison.OrdinalIgnoreCase));
        var processor = _paymentProcessors[type.SystemKey];
        processor.CollectData(order.Id, type.Id, null, null, _viewManager, new PaymentDataContext());

        var item = new PaymentItem(type, sum, null, false);
        Change(() => order.Payments = [.. order.Payments, item]);
        try
        {
            var context = new PaymentDataContext();
            processor.Pay(sum, order, item, Guid.NewGuid(), null, null, this, null, _viewManager, context);
            item.AdditionalData = new ExternalPaymentItemAdditionalData { CustomData = context.GetCustomData() };
            return item;
        }
        catch (PaymentActionFailedException)
        {
            Change(() => order.Payments = order.Payments.Where(payment => payment != item).ToList());
            throw;
        }
    }

    /// <summary>Pays the preliminary external payments with their kept data, then closes the order.</summary>
    public void Close(int number)
    {
        var order = FindOrder(number);
        foreach (var item in order.Payments.OfType<PaymentItem>().Where(item => item.IsPreliminary))
        {
            Processor(item).Pay(item.Sum, order, item, Guid.NewGuid(), null, null, this, null, _viewManager, Context(item));
            item.IsPreliminary = false;
        }

        order.Status = OrderStatus.Closed;
    }

    /// <summary>Returns the order's Dejavoo card payment and drops it.</summary>
    public void Return(int number)
    {
        var order = FindOrder(number);
        var item = order.Payments.OfType<PaymentItem>().First(item => ((PaymentType)item.Type).SystemKey == DejavooCardPaymentProcessor.SystemKey);
        Processor(item).ReturnPayment(item.Sum, order.Id, item.Type.Id, Guid.NewGuid(), null, null, null, _viewManager, Context(item));
        Change(() => order.Payments = order.Payments.Where(payment => payment != item).ToList());
    }

    /// <summary>Prints the fiscal cheque, then what the cheque task processors print after it.</summary>
    public void Cheque(int number)
    {
        var order = FindOrder(number);
        _output.WriteLine($"Cheque of order {order.Number}: {order.ResultSum}");
        foreach (var processor in _chequeTaskProcessors.ToList())
        {
            var result = processor.BeforeDoCheckAction(new ChequeTask { OrderId = order.Id }, null, null, _viewManager);
            result.AfterCheque?.ForEach(document => Print(_printer, document, false));
        }
    }

    public void PressButton(int number)
    {
        var order = FindOrder(number);
        _buttons.ToList().ForEach(button => button((order, this, _viewManager)));
    }

    public string Show(int number)
    {
        var order = FindOrder(number);
        return string.Join(Environment.NewLine, new[] { $"order {order.Number}: {order.ResultSum} {order.Status}" }
            .Concat(order.Payments.OfType<PaymentItem>().Select(item =>
                $"  payment {item.Type.Name} {item.Sum}{(item.IsPreliminary ? " preliminary" : "")} {Context(item).GetCustomData()}"))
            .Concat(order.Donations.Select(item => $"  donation {item.Type.Name} {item.Sum}")));
    }

    private IPaymentProcessor Processor(IPaymentItem item) => _paymentProcessors[((PaymentType)item.Type).SystemKey];

    private static PaymentDataContext Context(IPaymentItem item) => new((item.AdditionalData as ExternalPaymentItemAdditionalData)?.CustomData);

    private void Change(Action change)
    {
        lock (_sync)
            change();
    }

    #endregion Cashier

    #region IOperationService

    public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders()
    {
        lock (_sync)
            return _orders.OfType<IDeliveryOrder>().ToList();
    }

    public IDeliveryOrder TryGetDeliveryOrderById(Guid orderId) => TryGetOrderById(orderId) as IDeliveryOrder;

    public IOrder GetOrderById(Guid orderId) => TryGetOrderById(orderId) ?? throw new EntityNotFoundException($"Order {orderId} not found");

    public IOrder TryGetOrderById(Guid orderId)
    {
        lock (_sync)
            return _orders.FirstOrDefault(order => order.Id == orderId);
    }

    /// <summary>
    /// The order is ignored and every donation type is returned, whereas iikoFront returns only the
    /// types that are compatible with the given order.
    /// </summary>
    public IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order) => DonationTypes;

    public IPaymentItem AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType,
        IPaymentItemAdditionalData additionalData, bool isProcessed, decimal sum)
    {
        var found = (Order)GetOrderById(order.Id);
        var item = new PaymentItem(paymentType, sum, additionalData, !isProcessed);
        Change(() => found.Donations = [.. found.Donations, item]);
        return item;
    }

    public void DeleteDonation(ICredentials credentials, IOrder order, IPaymentItem donationItem)
    {
        var found = (Order)GetOrderById(order.Id);
        Change(() => found.Donations = found.Donations.Where(item => item.Id != donationItem.Id).ToList());
    }

    public IPaymentItem AddPaymentItem(ICredentials credentials, IOrder order, IPaymentType paymentType,
        IPaymentItemAdditionalData additionalData, bool isPreliminary, decimal sum)
    {
        var found = (Order)GetOrderById(order.Id);
        var item = new PaymentItem(paymentType, sum, additionalData, isPreliminary);
        Change(() => found.Payments = [.. found.Payments, item]);
        return item;
    }

    public IRestaurant GetHostRestaurant() => _restaurant;

    /// <summary>
    /// checkConfigured is ignored and the single in-memory printer is always returned, so this stub
    /// never returns null, unlike iikoFront when no printer is set.
    /// </summary>
    public IPrinterRef TryGetReceiptChequePrinter(bool checkConfigured) => _printer;

    public IPrinterRef TryGetBillPrinter(IRestaurantSection section, bool checkConfigured) => _printer;

    public IPrinterRef TryGetDocumentPrinter(IRestaurantSection section, bool checkConfigured) => _printer;

    public IPrinterRef GetReportPrinter() => _printer;

    /// <summary>
    /// The printer and waitPrinted arguments are ignored. The markup is written to the text output
    /// instead of being sent to a printer as iikoFront does.
    /// </summary>
    public void Print(IPrinterRef printer, Document document, bool waitPrinted)
    {
        lock (_output)
            _output.WriteLine(document.Markup);
    }

    public ICredentials GetDefaultCredentials() => new Credentials();

    public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;

    public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).SystemKey;

    public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
    {
        _paymentProcessors.Add(paymentProcessor.PaymentSystemKey, paymentProcessor);
        return new Registration(() => _paymentProcessors.Remove(paymentProcessor.PaymentSystemKey));
    }

    public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor)
    {
        _chequeTaskProcessors.Add(chequeTaskProcessor);
        return new Registration(() => _chequeTaskProcessors.Remove(chequeTaskProcessor));
    }

    public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback)
    {
        _buttons.Add(callback);
        return new Registration(() => _buttons.Remove(callback));
    }

    #endregion IOperationService
}
