/*
 * Builds the plug-in's services when iikoFront creates it. First come a daily file logger, a
 * private cache, the configuration service and a payment client aimed at the configured server.
 * Then come the payment-type, print and terminal services, which share those objects. It registers
 * three payment processors, a cheque task processor and an order-screen button, and keeps every
 * registration's IDisposable. A one-minute timer drives the terminal service's RemotePay. Dispose
 * first waits for the timer's callbacks to end, then drops the registrations and closes the
 * logger, so nothing runs against a disposed service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Clients.Dejavoo.Clients;
using Clients.Dejavoo.Models;
using Clients.Dejavoo.Models.Configs;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Interfaces;
using Plugin.App.Processors;
using Plugin.App.Services;
using Plugin.App.Services.Configs;
using Plugin.App.Services.Dejavoo;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;
using Serilog.Core;

namespace Plugin.App
{
    /// <summary>
    /// The plug-in's start: iikoFront creates it and disposes it when the plug-in is unloaded.
    /// </summary>
    public sealed class DejavooPlugin : IFrontPlugin
    {
        /// <summary>
        /// Kept as the concrete Logger so that Dispose can close the log file.
        /// </summary>
        private readonly Logger _logger;
        /// <summary>
        /// Every host registration returns an IDisposable, and disposing it in Dispose undoes that
        /// registration.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private readonly IDejavooPaymentsTypeService _paymentsTypeService;
        private readonly IDejavooPrintService _printService;
        private readonly IDejavooTerminalService _terminalService;
        private readonly Timer _remotePayTimer;

        public DejavooPlugin()
        {
            // Daily rolling makes Serilog add the day to the file name before the extension, so
            // each day gets its own file.
            var logPath = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "logs", "dejavoo-.log");
            // A terminal's auth key stays out of the log: the pay data that is logged carries its create body.
            _logger = new LoggerConfiguration().WriteTo.File(logPath, rollingInterval: RollingInterval.Day)
                .Destructure.ByTransforming<DejavooBody>(body => new { body.Amount, body.TipAmount, body.ReferenceId, body.Tpn, body.MerchantNumber, body.InvoiceNumber, body.PaymentType })
                .CreateLogger();
            // Code that logs through the static Log class writes to the same file.
            Log.Logger = _logger;

            var operations = PluginContext.Operations;
            // The plug-in's own cache: CachingService() alone shares one cache with everything in the process.
            var cache = new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
            var configurationService = new DejavooConfigurationService(PluginContext.Integration, cache, _logger);
            // The server is read only once, here. A later change to it in the configuration
            // reaches this client only when the plug-in is created again.
            var paymentClient = new PaymentClient(new DejavooClientConfig { Server = configurationService.Get().Server }, _logger);
            var credentials = operations.GetDefaultCredentials();
            _paymentsTypeService = new DejavooPaymentsTypeService(operations);
            _printService = new DejavooPrintService(_logger, operations, _paymentsTypeService);
            // The payment-type service is built first because the print and terminal services both
            // take it. The terminal service also takes the print service.
            _terminalService = new DejavooTerminalService(_logger, credentials, operations, paymentClient, _paymentsTypeService, _printService, configurationService);

            _subscriptions.Add(operations.RegisterPaymentSystem(new DejavooCardPaymentProcessor(_logger, credentials, _terminalService, _printService)));
            _subscriptions.Add(operations.RegisterPaymentSystem(new DejavooTipPaymentProcessor(_logger)));
            _subscriptions.Add(operations.RegisterPaymentSystem(new DejavooTaxPaymentProcessor(_logger)));
            _subscriptions.Add(operations.RegisterChequeTaskProcessor(new DejavooChequeTaskProcessor(_logger, operations, _printService)));
            _subscriptions.Add(operations.AddButtonToOrderEditScreen("Dejavoo: чаевые", context => AdjustTip(context.order, context.os, context.vm)));

            // A zero due time makes the first RemotePay start at once on a thread-pool thread.
            // After that it runs once a minute.
            _remotePayTimer = new Timer(_ => RemotePay(), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            _logger.Information("[DejavooPlugin] Started.");
        }

        public void Dispose()
        {
            // Dispose(WaitHandle) signals once any running callback has finished. It returns false
            // when the timer was already disposed, and then there is nothing to wait for.
            using (var timerDisposed = new ManualResetEvent(false))
            {
                if (_remotePayTimer.Dispose(timerDisposed))
                    timerDisposed.WaitOne();
            }

            _subscriptions.ForEach(subscription => subscription.Dispose());
            _logger.Information("[DejavooPlugin] Stopped.");
            _logger.Dispose();
        }

        /// <summary>
        /// An exception thrown out of a timer callback would end the process. So every failure is
        /// logged here, and the next tick tries again.
        /// </summary>
        private void RemotePay()
        {
            try
            {
                _terminalService.RemotePay(PluginContext.Operations);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "[DejavooPlugin][{Method}] {Error}", nameof(RemotePay), ex.Message);
            }
        }

        private void AdjustTip(IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            // Takes the first payment whose stored data reads as DejavooPayData. Any further
            // terminal payments in the order are not touched.
            var payment = order.Payments.FirstOrDefault(item => _paymentsTypeService.GetPayData(item) != null);
            if (payment == null)
            {
                const string msg = "В заказе нет оплаты через платежный терминал Dejavoo.";
                _printService.ErrorPrint(null, msg);
                throw new PaymentActionFailedException(msg);
            }

            var settings = new ExtendedInputDialogSettings { NumericInputMode = NumericInputMode.Decimal };
            // Any result that is not a DecimalInputDialogResult, null included, ends the action
            // with nothing changed.
            if (viewManager.ShowExtendedInputDialog("Dejavoo: чаевые", "Введите сумму чаевых", settings) is not DecimalInputDialogResult result)
                return;

            // The tip cheque is printed only after the adjustment returns. If the adjustment
            // throws, nothing is printed.
            _terminalService.AdjustTipToPayment(order, payment, result.Decimal, operationService);
            _printService.PrintAdjustTipCheque(payment);
        }
    }
}
