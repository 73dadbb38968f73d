/*
 * Registers a tax payment system under its own key and name. Its one real behaviour is refusing
 * manual entry: CollectData throws PaymentActionFailedException when the payment data context
 * carries no custom data. Every other hook only logs its name, and CanPaySilently and
 * OnPreliminaryPaymentEditing return false. Pay and ReturnPayment make no external call, so this
 * type of payment is never sent to a terminal by this class.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using Plugin.Sdk.Attributes;
using Serilog;

namespace Plugin.App.Processors
{
    [Precreation]
    public sealed class DejavooTaxPaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Distinct from the card and tip keys, so each processor is registered as its own payment
        /// system.
        /// </summary>
        public static string SystemKey => "dejavoo_tax_payment";

        public static string SystemName => "Dejavoo Tax Pay";

        public string PaymentSystemKey => SystemKey;

        public string PaymentSystemName => SystemName;

        private readonly ILogger _logger;

        /// <summary>
        /// Takes only a logger; the class has no terminal or print dependency.
        /// </summary>
        public DejavooTaxPaymentProcessor(ILogger logger)
        {
            _logger = logger;
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(CanPaySilently));

            // False for every input, so silent payment is never offered for this type.
            return false;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // A null, empty or whitespace result, such as "  ", counts as missing and blocks
                // the payment. Any non-blank text lets it through, whatever its content.
                if (string.IsNullOrWhiteSpace(context.GetCustomData()))
                    throw new PaymentActionFailedException("Данный тип оплаты не может быть добавлен вручную.");
            }
            catch (PaymentActionFailedException)
            {
                // Rethrown so the refusal reaches the caller instead of being swallowed by the
                // catch below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a null context, is logged through the static Serilog
                // Log and swallowed. CollectData then returns normally and the payment is not
                // blocked.
                Log.Error(ex, ex.Message);
            }
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPayment));
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPaymentSilently));
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPaymentAdded));
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPreliminaryPaymentEditing));

            return false;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Only logs; the sum is not checked or recorded here.
            _logger.Information("Call {MethodName}", nameof(Pay));
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(PaySilently));
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Only logs; nothing is reversed.
            _logger.Information("Call {MethodName}", nameof(ReturnPayment));
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(ReturnPaymentWithoutOrder));
        }
    }
}
