/*
 * Hooks into iikoFront's cheque printing. Before a cheque is printed, it fetches the order by the
 * task's order id. It passes all of that order's payments to the print service and hands back to
 * the host whatever result the print service returns. It keeps no state of its own.
 */
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Processors
{
    public sealed class DejavooChequeTaskProcessor : IChequeTaskProcessor
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IDejavooPrintService _printService;

        public DejavooChequeTaskProcessor(ILogger logger, IOperationService operationService, IDejavooPrintService printService)
        {
            _logger = logger;
            _operationService = operationService;
            _printService = printService;
        }

        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(BeforeDoCheckAction));

            return _printService.GetOfflinePayment(_operationService.GetOrderById(chequeTask.OrderId).Payments);
        }
    }
}
