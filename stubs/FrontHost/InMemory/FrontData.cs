// Stand-in for iikoFront: the in-memory orders, payment and donation types, restaurant, printer, dialogs
// and payment data contexts that the operation service hands to the plug-in.
using System.Globalization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace FrontHost.InMemory;

public class Order(int number, decimal resultSum) : IOrder
{
    public Guid Id { get; } = Guid.NewGuid();
    public int Number => number;
    public decimal ResultSum => resultSum;
    public OrderStatus Status { get; set; }
    public IReadOnlyList<IPaymentItem> Payments { get; set; } = [];
    public IReadOnlyList<IPaymentItem> Donations { get; set; } = [];
}

public class DeliveryOrder(int number, decimal resultSum) : Order(number, resultSum), IDeliveryOrder;

public class PaymentItem(IPaymentType type, decimal sum, IPaymentItemAdditionalData additionalData, bool isPreliminary) : IPaymentItem
{
    public Guid Id { get; } = Guid.NewGuid();
    public decimal Sum => sum;
    public IPaymentType Type => type;
    public IPaymentItemAdditionalData AdditionalData { get; set; } = additionalData;
    public bool IsPreliminary { get; set; } = isPreliminary;
}

public class PaymentType(string name, PaymentTypeKind kind, string systemKey) : IPaymentType
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Name => name;
    public PaymentTypeKind Kind => kind;
    public string SystemKey => systemKey;
}

public class DonationType(string name, params IPaymentType[] paymentTypes) : IDonationType
{
    public string Name => name;
    public IReadOnlyList<IPaymentType> PaymentTypes => paymentTypes;
}

public class Restaurant(string name, string address) : IRestaurant
{
    public string Name => name;
    public string Address => address;
}

public class Printer : IPrinterRef;

public class Credentials : ICredentials;

public class PaymentDataContext(string customData = null) : IPaymentDataContext
{
    private string _customData = customData;
    public string GetCustomData() => _customData;
    public void SetCustomData(string data) => _customData = data;
}

public class ViewManager(TextReader input, TextWriter output) : IViewManager
{
    /// <summary>
    /// Prints the title and hint as a line of text, then reads one line and parses it as an
    /// invariant-culture decimal, giving null when it does not parse. The settings are ignored,
    /// whereas iikoFront shows the cashier a dialog window.
    /// </summary>
    public IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings)
    {
        output.WriteLine($"{title}: {hint}");
        return decimal.TryParse(input.ReadLine(), NumberStyles.Number, CultureInfo.InvariantCulture, out var value)
            ? new DecimalInputDialogResult(value)
            : null;
    }
}

public class FrontIntegration(string configsDirectory) : IPluginIntegrationService
{
    public string GetConfigsDirectoryPath() => configsDirectory;
}

public class Registration(Action dispose) : IDisposable
{
    public void Dispose() => dispose();
}
