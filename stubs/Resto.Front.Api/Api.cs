// Stand-in for the iikoFront API (Resto.Front.Api): the host-facing interfaces that the plug-in calls, no behaviour.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }

        public static IPluginIntegrationService Integration { get; set; }
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    public interface IReceiptPrinter
    {
    }

    public interface IPaymentDataContext
    {
        string GetCustomData();

        void SetCustomData(string data);
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }

        string PaymentSystemName { get; }

        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);

        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
    }

    public interface IOperationService
    {
        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders();

        IDeliveryOrder TryGetDeliveryOrderById(Guid orderId);

        IOrder GetOrderById(Guid orderId);

        IOrder TryGetOrderById(Guid orderId);

        IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order);

        IPaymentItem AddDonation(ICredentials credentials, IOrder order, IDonationType donationType, IPaymentType paymentType, IPaymentItemAdditionalData additionalData, bool isProcessed, decimal sum);

        void DeleteDonation(ICredentials credentials, IOrder order, IPaymentItem donationItem);

        IPaymentItem AddPaymentItem(ICredentials credentials, IOrder order, IPaymentType paymentType, IPaymentItemAdditionalData additionalData, bool isPreliminary, decimal sum);

        IRestaurant GetHostRestaurant();

        IPrinterRef TryGetReceiptChequePrinter(bool checkConfigured);

        IPrinterRef TryGetBillPrinter(IRestaurantSection section, bool checkConfigured);

        IPrinterRef TryGetDocumentPrinter(IRestaurantSection section, bool checkConfigured);

        IPrinterRef GetReportPrinter();

        void Print(IPrinterRef printer, Document document, bool waitPrinted);

        ICredentials GetDefaultCredentials();

        IReadOnlyList<IPaymentType> GetPaymentTypes();

        string GetPaymentSystemKey(IPaymentType paymentType);

        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);

        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);

        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback);
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class OperationServiceExtensions
    {
        public static IPaymentItem AddPreliminaryPaymentItem(this IOperationService operationService, decimal sum, IPaymentItemAdditionalData additionalData, IPaymentType paymentType, IDeliveryOrder order, ICredentials credentials)
            => operationService.AddPaymentItem(credentials, order, paymentType, additionalData, true, sum);
    }
}

namespace Resto.Front.Api.Devices
{
    public interface IChequeTaskProcessor
    {
        BeforeDoCheckActionResult BeforeDoCheckAction(Data.Device.Tasks.ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        Data.View.IInputDialogResult ShowExtendedInputDialog(string title, string hint, Data.View.ExtendedInputDialogSettings settings);
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }

    public class EntityAlreadyInUseException : Exception
    {
    }

    public class EntityModifiedException : Exception
    {
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message)
        {
        }
    }
}
