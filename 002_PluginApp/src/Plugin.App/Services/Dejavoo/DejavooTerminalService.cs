/*
 * Connects the point-of-sale order API to a card terminal payment client. Pay runs a terminal sale
 * for one payment item and stores the card result as JSON. Cancel sends a return built from that
 * stored request. AdjustTipToPayment sends a tip adjustment. RemotePay polls each configured
 * terminal's transaction list and attaches terminal-side payments to open delivery orders. Every
 * terminal reply is checked in the same order: zero transport status, IsSuccessful, null Data,
 * null GeneralResponse, then the status code, where "0000" or null counts as success. In the
 * user-facing methods each failure prints an error and throws PaymentActionFailedException. Tip
 * and tax amounts are kept as order donations, linked to the payment by ReferenceId.
 */
using System;
using System.Linq;
using Clients.Dejavoo.Interfaces;
using Clients.Dejavoo.Models;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Serilog;

namespace Plugin.App.Services.Dejavoo;

/// <summary>
/// Terminal settings come from the configuration service on each call, so a change to the terminal
/// list takes effect without rebuilding this service.
/// </summary>
public class DejavooTerminalService : IDejavooTerminalService
{
    private readonly ILogger _logger;
    /// <summary>
    /// The injected operation service is used here only to read orders. Edits go through the
    /// operationService passed into each method, except in Cancel, where this injected one also
    /// deletes donations.
    /// </summary>
    private readonly IOperationService _operationService;
    private readonly IPaymentClient _paymentClient;
    private readonly ICredentials _credentials;
    private readonly IDejavooPaymentsTypeService _paymentsTypeService;
    private readonly IDejavooPrintService _printService;
    private readonly BaseConfigurationService<DejavooConfig> _configurationService;
    
    public DejavooTerminalService(ILogger logger,
                                  ICredentials credentials,
                                  IOperationService operationService,
                                  IPaymentClient paymentClient, 
                                  IDejavooPaymentsTypeService paymentsTypeService,
                                  IDejavooPrintService printService,
                                  BaseConfigurationService<DejavooConfig> configurationService)
    {
        _logger = logger;
        _operationService = operationService;
        _paymentClient = paymentClient;
        _credentials = credentials;
        _paymentsTypeService = paymentsTypeService;
        _printService = printService;
        _configurationService = configurationService;
    }
    
    /// <summary>
    /// Matches successful terminal transactions to new delivery orders by invoice number and adds
    /// each one as a preliminary card payment plus tip and tax donations. Transactions whose
    /// ReferenceId is already on one of those orders' payments are skipped, so calling this
    /// repeatedly does not add the same payment twice. Failures on one order are logged and do not
    /// stop the others.
    /// </summary>
    public void RemotePay(IOperationService operationService)
    {
        var cardType = _paymentsTypeService.GetCardType();
        var tipsType = _paymentsTypeService.GetTipsType();
        var taxType = _paymentsTypeService.GetTaxType();
        var configuration = _configurationService.Get();
        // Only delivery orders with a positive ResultSum and status New are candidates. For
        // example, an order already paid down to zero is ignored.
        var incompleteOrders = _operationService.GetDeliveryOrders().Where(item => item.ResultSum > 0).Where(item => item.Status == OrderStatus.New);
        // Collects the ReferenceIds already recorded in the pay data of these orders' payments.
        // Payments without pay data, or with a null ReferenceId, contribute nothing.
        var referenceIds = incompleteOrders.SelectMany(order => order.Payments.Select(payment => _paymentsTypeService.GetPayData(payment)?.ReferenceId)).Where(item => item != null);

        foreach (var terminal in configuration.Terminals)
        {
            // Pages through the list in windows of 500: i takes the values 1, 501, 1001 and so on
            // up to 4001, which is at most nine requests per terminal. The first window asks for
            // indices 1 to 501.
            for (var i = 1; i < 4500; i+=500)
            {
                var body = new StatusListBody
                {
                    Authkey = terminal.AuthKey,
                    Tpn = terminal.Tpn,
                    TransactionFromIndex = i,
                    TransactionToIndex = i + 500,
                };
                var result = _paymentClient.StatusList(body);
                // A status code of 0 means no reply was received. Like any failure below, it only
                // breaks out to the next terminal; nothing is thrown.
                if (result.StatusCode == 0 || !result.IsSuccessful)
                    break;

                var data = result.Data;
                if (data == null)
                    break;
                
                var response = data.GeneralResponse;
                // An error status or an empty transaction list is treated as the end of the data
                // for this terminal.
                if (response == null || (response.StatusCode != "0000" && response.StatusCode != null) || data.Transactions.Any() == false)
                    break;

                // Keeps transactions not yet applied whose own status is "0000" or null.
                // Transactions without a GeneralResponse are dropped.
                var successTransactions = data.Transactions
                   .Where(item => referenceIds.Contains(item.ReferenceId) == false)
                   .Where(item => item.GeneralResponse != null)
                   .Where(item => item.GeneralResponse.StatusCode == "0000" || item.GeneralResponse.StatusCode == null);
                
                var invoices = successTransactions.Select(item => item.InvoiceNumber);
                // InvoiceNumber is compared with the order number as a string, which is how Pay
                // and CreateBody below fill the invoice field.
                var orders = incompleteOrders.Where(item => invoices.Contains(item.Number.ToString())).ToList();

                orders.ForEach(order =>
                {
                    // One order can receive several transactions if more than one carries its
                    // number.
                    foreach (var tran in successTransactions.Where(item => item.InvoiceNumber == order.Number.ToString()))
                    {
                        var amounts = tran.Amounts;
                        var amount = amounts.Amount;
                        // CreateBody is rebuilt from the current terminal settings and the
                        // transaction's ReferenceId so that Cancel and AdjustTipToPayment can
                        // later resend it for this payment.
                        var payData = new DejavooPayData
                        {
                            Amount = amount,
                            Tip = amounts.TipAmount,
                            Tax = amounts.TaxAmount,
                            Last4 = tran.CardData.Last4,
                            CardType = tran.CardData.CardType,
                            AuthCode = tran.AuthCode,
                            BatchNumber = tran.BatchNumber,
                            PaymentType = tran.PaymentType,
                            ReferenceId = tran.ReferenceId,
                            TransactionNumber = tran.TransactionNumber,
                            CreateBody = new DejavooBody(terminal.Tpn, terminal.AuthKey, amount, tran.ReferenceId, order.Number.ToString()){MerchantNumber = terminal.MerchantNumber},
                        };
                        
                        // The same JSON goes on the payment item and, through UpdateDonation, on
                        // its tip and tax donations. DeleteDonation later pairs them by
                        // ReferenceId.
                        var additionalData = new ExternalPaymentItemAdditionalData { CustomData = payData.ToJson() };
                        try
                        {
                            // Orders that are not delivery orders are skipped without logging.
                            if (order is IDeliveryOrder uncompletedOrder)
                            {
                                _logger.Information("[DejavooTerminal][{Method}] Number:{Number}", nameof(RemotePay), order.Number);
                                _logger.Information("[DejavooTerminal][{Method}] ResultSum:{ResultSum}", nameof(RemotePay), order.ResultSum);
                                _logger.Information("[DejavooTerminal][{Method}] Amount:{Amount}", nameof(RemotePay), payData.Amount);
                                _logger.Information("[DejavooTerminal][{Method}] Tip:{Tip}", nameof(RemotePay), payData.Tip);
                                _logger.Information("[DejavooTerminal][{Method}] Tax:{Tax}", nameof(RemotePay), payData.Tax);
                                
                                // Fetches the current state of the order by id before editing,
                                // using the caller's operation service.
                                uncompletedOrder = operationService.TryGetDeliveryOrderById(uncompletedOrder.Id);

                                // если добавить чаевые прям сюда внутри сразу после добавления карточной оплаты, то чаевые не раставляются по официантам
                                // поэтому мы добавляем чаевые отдельно позже
                                operationService.AddPreliminaryPaymentItem(amount, additionalData, cardType, uncompletedOrder, _credentials);
                                // Tip first, then tax. A zero amount removes any existing donation
                                // of that type tied to this ReferenceId.
                                UpdateDonation(operationService, uncompletedOrder, tipsType, payData, payData.Tip);
                                UpdateDonation(operationService, uncompletedOrder, taxType, payData, payData.Tax);
                                
                                _logger.Information("[DejavooTerminal][{Method}] {@Data}", nameof(RemotePay), payData);
                            }
                        }
                        catch (Exception ex)
                        {
                            // These three exceptions mean the order was locked, changed or removed
                            // meanwhile, so they are logged as information only. If no payment
                            // with this ReferenceId was added, a later call finds the transaction
                            // again.
                            if (ex is EntityAlreadyInUseException or EntityModifiedException or EntityNotFoundException)
                                _logger.Information("[DejavooTerminal][{Method}] Заказ доставки {Number}:{Id} не был обработан из-за ошибки: {Error}", nameof(RemotePay), order.Number, order.Id, ex.Message);
                            else
                                _logger.Error(ex, ex.Message);
                        }
                    }
                });
            }
        }
    }
    
    /// <summary>
    /// Charges one payment item on the main terminal and returns its pay data. Every failure prints
    /// an error and throws PaymentActionFailedException, so the payment is not completed.
    /// </summary>
    public DejavooPayData Pay(IOrder order, IPaymentItem payment, IPaymentDataContext context, IOperationService operationService)
    {
        // If the payment already carries pay data, it has been charged, and that data is returned
        // without contacting the terminal.
        var payData = _paymentsTypeService.GetPayData(payment);
        if (payData != null)
            return payData;
        
        // Only the first terminal marked IsMain is used; the others are used only by RemotePay.
        var terminal = _configurationService.Get().Terminals.FirstOrDefault(item => item.IsMain);
        if (terminal == null)
        {
            var msg = "Не настроен платежный терминал.";
            _printService.ErrorPrint(null, msg);
            throw new PaymentActionFailedException(msg);
        }
        
        var tpn = terminal.Tpn;
        var authKey = terminal.AuthKey;
        var merchantNumber = terminal.MerchantNumber;
        // The invoice number is the order number and the ReferenceId is the payment item's id. For
        // example, order 57 with payment id X is sent as invoice "57", reference X.
        var invoiceNumber = order.Number.ToString();
        var referenceId = payment.Id.ToString();
        var amount = payment.Sum;
        var body = new DejavooBody(tpn, authKey, amount, referenceId, invoiceNumber){MerchantNumber = merchantNumber};
        
        var result = _paymentClient.Sale(body);
        // Status code 0 means the terminal gave no reply at all, as opposed to an error reply.
        if (result.StatusCode == 0)
        {
            const string msg = "Не удалось получить ответ от платежного терминала.";
            _printService.ErrorPrint(null, msg);
            throw new PaymentActionFailedException(msg);
        }

        if (result.IsSuccessful == false)
        {
            const string msg = "Не удалось провести оплату через платежный терминал.";
            _printService.ErrorPrint(null, msg);
            throw new PaymentActionFailedException(msg);
        }

        var data = result.Data;
        if (data == null)
        {
            const string msg = "Не удалось провести оплату через платежный терминал.(Пустой ответ).";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }

        var response = data.GeneralResponse;
        var amounts = data.Amounts;
        if (response == null)
        {
            const string msg = "Не удалось провести оплату через платежный терминал.(Пустой GeneralResponse).";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }
        
        // "0001" means the card covered only part of the sum. The partially charged amount is
        // returned right away by reusing the sale body with Amount set to that figure, for example
        // 30 of a 50 sale. If the return's status is not "0000" or null, the message tells staff
        // to refund it manually.
        if (response.StatusCode == "0001")
        {
            var msg = "Не удалось провести оплату через платежный терминал.(Доступна только частичная оплата).\nДля успешной оплаты по этой карте требуется создать платеж с суммой остатка по карте";
            body.Amount = amounts.Amount;
            var reversal = _paymentClient.Return(body);
            var reversed = reversal.IsSuccessful ? reversal.Data?.GeneralResponse : null;
            if (reversed == null || reversed.StatusCode != "0000" && reversed.StatusCode != null)
                msg = $"Не удалось провести оплату через платежный терминал.(Доступна только частичная оплата).\nНе удалось вернуть частично списанную сумму {amounts.Amount}: верните её через платежный терминал.";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }
        
        // Any other non-null status besides "0000" is a decline, and the terminal's
        // DetailedMessage is shown.
        if (response.StatusCode != "0000" && response.StatusCode != null)
        {
            var msg = $"Не удалось провести оплату через платежный терминал.\n{response.DetailedMessage}.";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }
        
        payData = new DejavooPayData
        {
            Amount = amounts.Amount,
            Tip = amounts.TipAmount,
            Tax = amounts.TaxAmount,
            Last4 = data.CardData.Last4,
            CardType = data.CardData.CardType,
            AuthCode = data.AuthCode,
            BatchNumber = data.BatchNumber,
            PaymentType = data.PaymentType,
            ReferenceId = data.ReferenceId,
            TransactionNumber = data.TransactionNumber,
            CreateBody = body
        };
        
        // Cancel reads this JSON back from the payment context, so the context must hold it before
        // the payment can be cancelled.
        context.SetCustomData(payData.ToJson());

        // A tip or tax entered on the terminal is added as a donation. Since payData is built just
        // above, nothing from an earlier donation can match it yet.
        var tipsType = _paymentsTypeService.GetTipsType();
        UpdateDonation(operationService, order, tipsType, payData, payData.Tip);

        var taxType = _paymentsTypeService.GetTaxType();
        UpdateDonation(operationService, order, taxType, payData, payData.Tax);
        
        _logger.Information("[DejavooTerminal][{Method}] {@Data}", nameof(Pay), payData);

        return payData;
    }
    
    /// <summary>
    /// Returns the stored sale on the terminal and then removes its tip and tax donations from the
    /// order, if one is given.
    /// </summary>
    public void Cancel(Guid? orderId, IPaymentDataContext context)
    {
        var payData = context.GetCustomData().GetObjectFromJson<DejavooPayData>();
        // Only the request body gets a new random ReferenceId. payData.ReferenceId stays the
        // sale's, which lets DeleteDonation below still find the sale's donations.
        payData.CreateBody.ReferenceId = Guid.NewGuid().ToString();
        var result = _paymentClient.Return(payData.CreateBody);

        if (result.StatusCode == 0)
        {
            const string msg = "Не удалось получить ответ от платежного терминала.";
            _printService.ErrorPrint(null, msg);
            throw new PaymentActionFailedException(msg);
        }

        if (result.IsSuccessful == false)
        {
            const string msg = "Не удалось провести отменцу через платежный терминал.";
            _printService.ErrorPrint(null, msg);
            throw new PaymentActionFailedException(msg);
        }

        var data = result.Data;
        if (data == null)
        {
            const string msg = "Не удалось провести отмену через платежный терминал.(Пустой ответ).";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }

        var response = data.GeneralResponse;
        if (response == null)
        {
            const string msg = "Не удалось провести отмену через платежный терминал.(Пустой GeneralResponse).";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }
        
        if (response.StatusCode != "0000" && response.StatusCode != null)
        {
            var msg = $"Не удалось провести отмену через платежный терминал.\n{response.DetailedMessage}.";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }

        // Donations are cleaned up only after a successful return, and only when the order id is
        // given and the order still exists.
        if (orderId is not null)
        {
            var order = _operationService.TryGetOrderById(orderId.Value);
            if (order != null)
            {
                // Cleanup errors are logged, not rethrown, so a completed terminal return is never
                // reported as failed.
                try
                {
                    var tipsType = _paymentsTypeService.GetTipsType();
                    DeleteDonation(_operationService, order, tipsType, payData);
                    
                    var taxType = _paymentsTypeService.GetTaxType();
                    DeleteDonation(_operationService, order, taxType, payData);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }
            }
        }
        
        _logger.Information("[DejavooTerminal][{Method}]", nameof(Cancel));
    }
    
    /// <summary>
    /// Sends the new tip for an existing payment to the terminal and, on success, replaces that
    /// payment's tip donation with the new amount.
    /// </summary>
    public void AdjustTipToPayment(IOrder order, IPaymentItem payment, decimal tip, IOperationService operationService)
    {
        var payData = _paymentsTypeService.GetPayData(payment);
        
        // The stored sale body is reused with TipAmount set. A tip of 0 still goes to the
        // terminal, then removes the tip donation.
        var body = payData.CreateBody;
        body.TipAmount = tip;
        var result = _paymentClient.TipAdjust(body);
        
        if (result.StatusCode == 0)
        {
            const string msg = "Не удалось получить ответ от платежного терминала.";
            _printService.ErrorPrint(null, msg);
            throw new PaymentActionFailedException(msg);
        }

        if (result.IsSuccessful == false)
        {
            const string msg = "Не удалось провести отменцу через платежный терминал.";
            _printService.ErrorPrint(null, msg);
            throw new PaymentActionFailedException(msg);
        }

        var data = result.Data;
        if (data == null)
        {
            const string msg = "Не удалось провести отмену через платежный терминал.(Пустой ответ).";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }

        var response = data.GeneralResponse;
        if (response == null)
        {
            const string msg = "Не удалось провести отмену через платежный терминал.(Пустой GeneralResponse).";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }
        
        if (response.StatusCode != "0000" && response.StatusCode != null)
        {
            var msg = $"Не удалось провести отмену через платежный терминал.\n{response.DetailedMessage}.";
            _printService.ErrorPrint(data, msg);
            throw new PaymentActionFailedException(msg);
        }
        
        var tipsType = _paymentsTypeService.GetTipsType();
        // Only the tip donation changes here; tax donations stay as they were.
        UpdateDonation(operationService, order, tipsType, payData, tip);
        
        _logger.Information("[DejavooTerminal][{Method}]", nameof(AdjustTipToPayment));
    }

    /// <summary>
    /// Deletes the order's donations of the given payment type whose pay data has the same
    /// non-blank ReferenceId as data.
    /// </summary>
    private void DeleteDonation(IOperationService operationService, IOrder order, IPaymentType type, DejavooPayData data)
    {
        // A missing type throws even when there would be nothing to delete. This is why Cancel
        // wraps its two calls in a try block.
        if (type == null)
        {
            const string msg = "Не настроен тип оплаты (для чаевых или налога).";
            _logger.Warning(msg);
            _printService.ErrorPrint(null, msg);
            throw new PaymentActionFailedException(msg);
        }

        // Donations without readable pay data, or with a blank ReferenceId, never match. The list
        // is copied before deleting so the order's collection is not changed while it is being
        // read.
        order.Donations
             .Where(x => x.Type.Id == type.Id)
             .Where(item =>
              {
                  var itemData = _paymentsTypeService.GetPayData(item);
                  if (itemData == null)
                      return false;
              
                  if (string.IsNullOrWhiteSpace(itemData.ReferenceId))
                      return false;
                  
                  return itemData.ReferenceId == data.ReferenceId;
              })
             .ToList()
             .ForEach(item =>
              {
                  // Reloads the order before each delete so every delete works on the state left
                  // by the previous one.
                  order = operationService.GetOrderById(order.Id);
                  operationService.DeleteDonation(_credentials, order, item);
                  _logger.Information("[DeleteDonation] Id:{Id} Name:{Name} Sum:{Sum}", item.Id, item.Type.Name, item.Sum);
              });
    }

    /// <summary>
    /// Sets the donation of this payment type for the payment in data to value. A positive value
    /// replaces any existing one; zero or a negative value only deletes. For example, a tip
    /// adjusted from 5 to 3 removes the 5 donation and adds a 3 one; adjusting it to 0 only removes
    /// it.
    /// </summary>
    private void UpdateDonation(IOperationService operationService, IOrder order, IPaymentType type, DejavooPayData data, decimal value)
    {
        // Type and donation setup are checked only when something is to be added, so an unset type
        // still throws from DeleteDonation in the else branch.
        if (value > 0)
        {
            if (type == null)
            {
                const string msg = "Не настроен тип оплаты (для чаевых или налога).";
                _logger.Warning(msg);
                _printService.ErrorPrint(null, msg);
                throw new PaymentActionFailedException(msg);
            }
            
            _logger.Information("Попытка добавить donation type {DonationTypeName} в заказ {OrderNumber}:{OrderId} со значением {Value}.", type.Name, order.Number, order.Id, value);

            // Picks the first donation type allowed for this order whose payment types include the
            // given type.
            var donation = operationService.GetDonationTypesCompatibleWith(order)
                                           .FirstOrDefault(item => item.PaymentTypes.Select(paymentType => paymentType.Id).Contains(type.Id));
            if (donation == null)
            {
                _logger.Warning("Donation type {DonationTypeName} не был найден для заказа {OrderNumber}:{OrderId}.", type.Name, order.Number, order.Id);
                var msg = $"Для типа оплаты {type.Name} не настроена логика чаевых.";
                _printService.ErrorPrint(null, msg);
                throw new PaymentActionFailedException(msg);
            }
            
            // Removes the previous donation for the same ReferenceId first, so repeated calls do
            // not pile up duplicates.
            DeleteDonation(operationService, order, type, data);
            
            // Reloads the order after the deletions so AddDonation sees the current state.
            order = operationService.GetOrderById(order.Id);
            
            // For external payment types the pay data goes into CustomData.
            if (type.Kind == PaymentTypeKind.External)
            {
                var additionalData = new ExternalPaymentItemAdditionalData { CustomData = data.ToJson() };
                var addedDonation = operationService.AddDonation(_credentials, order, donation, type, additionalData, true, value);
                _logger.Information("[AddDonation] Id:{Id} Name:{Name} Sum:{Sum}", addedDonation.Id, addedDonation.Type.Name, addedDonation.Sum);
                return;
            }
            
            // For card payment types the JSON goes into the CardNumber field. For any other kind,
            // the old donation has been removed and nothing new is added.
            if (type.Kind == PaymentTypeKind.Card)
            {
                var additionalData = new CardPaymentItemAdditionalData { CardNumber = data.ToJson() };
                var addedDonation = operationService.AddDonation(_credentials, order, donation, type, additionalData, true, value);
                _logger.Information("[AddDonation] Id:{Id} Name:{Name} Sum:{Sum}", addedDonation.Id, addedDonation.Type.Name, addedDonation.Sum);
                return;
            }
        }
        else
        {
            // With a zero or negative value, any matching donation is removed, which is how a tip
            // or tax dropped to 0 disappears from the order.
            DeleteDonation(operationService, order, type, data);
        }
    }
}
