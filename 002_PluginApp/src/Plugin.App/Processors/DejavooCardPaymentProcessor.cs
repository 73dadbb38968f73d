/*
 * Registers a card payment system with the front-office API under a fixed key and display name.
 * Only interactive Pay and ReturnPayment do real work, and both hand it to an injected terminal
 * service. Every other IPaymentProcessor hook just logs its own name, and the two boolean hooks
 * return false. Pay and ReturnPayment handle errors the same way. A PaymentActionFailedException
 * passes through unchanged. Any other exception is first printed as an error slip and then
 * rethrown as PaymentActionFailedException with the same message, so callers only ever see that
 * one exception type.
 */
using System;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Serilog;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Plugin.App.Processors
{
    [Precreation]
    public sealed class DejavooCardPaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Static so other code can match a payment type to this processor without an instance;
        /// PaymentSystemKey returns the same value per instance.
        /// </summary>
        public static string SystemKey => "dejavoo_card_payment";

        public static string SystemName => "Dejavoo Card Pay";

        public string PaymentSystemKey => SystemKey;

        public string PaymentSystemName => SystemName;

        private readonly ILogger _logger;
        private readonly ICredentials _credentials;
        /// <summary>
        /// Receives the Pay and ReturnPayment calls; no other member of this class uses it.
        /// </summary>
        private readonly IDejavooTerminalService _terminalService;
        /// <summary>
        /// Used only on the failure path, to print an error slip before rethrowing.
        /// </summary>
        private readonly IDejavooPrintService _printService;

        public DejavooCardPaymentProcessor(
            ILogger logger,
            ICredentials credentials,
            IDejavooTerminalService terminalService,
            IDejavooPrintService printService)
        {
            _logger = logger;
            _credentials = credentials;
            _terminalService = terminalService;
            _printService = printService;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                _logger.Information("Call {MethodName}", nameof(Pay));

                // Only the order, payment item, data context and operation service are forwarded;
                // sum, transactionId, cashier and the UI parameters stay here.
                _terminalService.Pay(order, paymentItem, context, operationService);
            }
            catch (PaymentActionFailedException)
            {
                // Rethrown as is, so an already typed failure gets no error slip here and is not
                // wrapped a second time.
                throw;
            }
            catch (Exception e)
            {
                // Null response data makes the print service print just the restaurant header and
                // this message, since there is no terminal response to show.
                _printService.ErrorPrint(null, e.Message);

                // For example, an InvalidOperationException with message "Timeout" leaves as
                // PaymentActionFailedException("Timeout").
                throw new PaymentActionFailedException(e.Message);
            }
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(CanPaySilently));

            // False for every input, so this processor never offers a silent payment.
            return false;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(CollectData));
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // No terminal call is made here, so an emergency cancel changes nothing on the
            // terminal side.
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPayment));
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPaymentSilently));
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPaymentAdded));
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPreliminaryPaymentEditing));

            // False for every input; the hook only logs.
            return false;
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(PaySilently));
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                _logger.Information("Call {MethodName}", nameof(ReturnPayment));

                // Only orderId and the context identify what to cancel; sum and transactionId are
                // not passed on.
                _terminalService.Cancel(orderId, context);
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Same failure path as Pay: print the message with no response data, then wrap it.
                _printService.ErrorPrint(null, e.Message);

                throw new PaymentActionFailedException(e.Message);
            }
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            // Makes no terminal call, so a return without an order is only logged.
            _logger.Information("Call {MethodName}", nameof(ReturnPaymentWithoutOrder));
        }
    }
}
