// Stand-in for the iikoFront API (Resto.Front.Api.Data): the data types that the plug-in reads, no behaviour.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        decimal ResultSum { get; }

        OrderStatus Status { get; }

        IReadOnlyList<Payments.IPaymentItem> Payments { get; }

        IReadOnlyList<Payments.IPaymentItem> Donations { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Card,
        External
    }

    public interface IPaymentType
    {
        Guid Id { get; }

        string Name { get; }

        PaymentTypeKind Kind { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }

        decimal Sum { get; }

        IPaymentType Type { get; }

        IPaymentItemAdditionalData AdditionalData { get; }
    }

    public interface IDonationType
    {
        IReadOnlyList<IPaymentType> PaymentTypes { get; }
    }

    public interface IPaymentItemAdditionalData
    {
    }

    public class ExternalPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }

    public class CardPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public string CardNumber { get; set; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }

    public interface IRestaurantSection
    {
    }

    public interface IRestaurant
    {
        string Name { get; }

        string Address { get; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public interface IPrinterRef
    {
    }

    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
    }

    public class CashRegisterChequeExtensions
    {
    }

    public class BeforeDoCheckActionResult
    {
        public List<Print.Document> AfterCheque { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
    }
}

namespace Resto.Front.Api.Data.View
{
    public enum NumericInputMode
    {
        None,
        Decimal
    }

    public class ExtendedInputDialogSettings
    {
        public NumericInputMode NumericInputMode { get; set; }
    }

    public interface IInputDialogResult
    {
    }

    public class DecimalInputDialogResult : IInputDialogResult
    {
        public DecimalInputDialogResult(decimal value)
        {
            Decimal = value;
        }

        public decimal Decimal { get; }
    }
}
