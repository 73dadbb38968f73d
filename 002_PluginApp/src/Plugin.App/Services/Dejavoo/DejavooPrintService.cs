/*
 * Builds printer markup for card payments and sends it to a printer. Payment slips are built from
 * pay data that the payment-type service extracts from each payment item. Error slips are built
 * from a terminal response plus a free-text description. Both are XElement trees of left, pair,
 * line, np and f2 nodes. GetOfflinePayment returns its markup in the AfterCheque list of a
 * BeforeDoCheckActionResult, while PrintAdjustTipCheque and ErrorPrint print theirs at once
 * through the first printer the operation service returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Serilog;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Device;
using Clients.Dejavoo.Models;


namespace Plugin.App.Services.Dejavoo
{
    public class DejavooPrintService : IDejavooPrintService
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IDejavooPaymentsTypeService _paymentsTypeService;

        public DejavooPrintService(
            ILogger logger,
            IOperationService operationService,
            IDejavooPaymentsTypeService paymentsTypeService)
        {
            _logger = logger;
            _operationService = operationService;
            _paymentsTypeService = paymentsTypeService;
        }

        public BeforeDoCheckActionResult GetOfflinePayment(IEnumerable<IPaymentItem> payments)
        {
            // The card payment type is looked up on every call and matched by Id, not by name.
            var paymentType = _paymentsTypeService.GetCardType();
            var dejavooPayments = payments.Where(item => item.Type.Id == paymentType.Id);
            // With no card payments, an empty result is returned and no document is added.
            if (!dejavooPayments.Any())
            {
                return new BeforeDoCheckActionResult();
            }

            // One outer left node collects a block per card payment, so a single document covers
            // them all.
            var markup = new XElement("left");

            foreach (var paymentItem in dejavooPayments)
            {
                markup.Add(GetChequePaymentData(paymentItem));
                // The separator follows every block, so two card payments give block, line, block,
                // line.
                markup.Add(new XElement("line"));
            }

            return new BeforeDoCheckActionResult { AfterCheque = new List<Document> { new Document { Markup = markup } } };
        }

        public void PrintAdjustTipCheque(IPaymentItem paymentItem)
        {
            var document = new Document { Markup = GetChequePaymentData(paymentItem) };
            Print(document);
        }

        public void ErrorPrint(ResponseData responseData, string description)
        {
            var document = new Document { Markup = GetChequePaymentData(responseData, description) };
            Print(document);
        }

        private void Print(Document document)
        {
            // Printers are tried in a fixed order: receipt cheque printer, bill printer, document
            // printer, and finally the report printer, which has no null check after it.
            var printer = _operationService.TryGetReceiptChequePrinter(false)
                          ?? _operationService.TryGetBillPrinter(null, false)
                          ?? _operationService.TryGetDocumentPrinter(null, false)
                          ?? _operationService.GetReportPrinter();

            _operationService.Print(printer, document, false);
        }

        private XElement GetChequePaymentData(ResponseData responseData, string description)
        {
            // The header is skipped when the host restaurant is null, and the slip starts straight
            // with the message.
            var restaurant = _operationService.GetHostRestaurant();
            var markup = new XElement("left");

            if (restaurant != null)
            {
                markup.Add(new XElement("line"));
                markup.Add(new XElement("left", new XElement("f2", restaurant.Name)));
                markup.Add(new XElement("left", new XElement("f2", restaurant.Address)));
                markup.Add(new XElement("line"));
            }

            // The null branch is the one used by the processors' error path: header plus
            // description and nothing else, with a blank description dropped.
            if (responseData == null)
            {
                if (!string.IsNullOrWhiteSpace(description))
                {
                    markup.Add(new XElement("left", description));
                }

                return markup;
            }

            if (responseData.GeneralResponse != null)
            {
                // The detailed message is printed in upper case in the f2 style; a null message
                // leaves an empty element.
                markup.Add(new XElement("left", new XElement("f2", responseData.GeneralResponse.DetailedMessage?.ToUpper())));
            }

            if (!string.IsNullOrWhiteSpace(description))
            {
                markup.Add(new XElement("left", description));
            }

            if (responseData.GeneralResponse != null)
            {
                // An np node comes before each group of pairs, here the response message and
                // status code.
                markup.Add(new XElement("np"));
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", $"Resp: {responseData.GeneralResponse.Message}"),
                        new XAttribute("right", $"Code: {responseData.GeneralResponse.StatusCode}")));
            }

            markup.Add(new XElement("np"));
            markup.Add(
                new XElement(
                    "pair",
                    new XAttribute("left", DateTime.Now.ToString("d")),
                    new XAttribute("right", DateTime.Now.ToString("hh:mm tt"))));
            markup.Add(new XElement("np"));

            if (responseData.CardData != null)
            {
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", responseData.CardData.CardType.ToUpper()),
                        new XAttribute("right", string.Empty)));
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", "Card number:"),
                        new XAttribute("right", "*" + responseData.CardData.Last4)));
            }

            // The reference id line is always printed, even when it is empty.
            markup.Add(new XElement("left", "RefID:" + responseData.ReferenceId));
            if (responseData.Amounts != null)
            {
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", "AMOUNT"),
                        new XAttribute("right", $"USD ${responseData.Amounts.Amount}")));
            }

            markup.Add(
                new XElement(
                    "pair",
                    new XAttribute("left", "Trans #" + responseData.TransactionNumber),
                    new XAttribute("right", "Batch #" + responseData.BatchNumber)));

            if (responseData.GeneralResponse != null)
            {
                markup.Add(new XElement("left", new XElement("f2", responseData.GeneralResponse.Message.ToUpper())));
            }

            return markup;
        }

        private XElement GetChequePaymentData(IPaymentItem payment)
        {
            var markup = new XElement("left");
            // When no pay data comes back, the result is an empty left node, and GetOfflinePayment
            // still adds a line after it.
            var payData = _paymentsTypeService.GetPayData(payment);
            if (payData != null)
            {
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", payData.CardType.ToUpper()),
                        new XAttribute("right", string.Empty)));
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", "Card number:"),
                        new XAttribute("right", "*" + payData.Last4)));
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", "Payment type:"),
                        new XAttribute("right", payData.PaymentType)));
                markup.Add(new XElement("left", "RefID:" + payData.ReferenceId));
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", "Resp:"),
                        new XAttribute("right", "APPROVAL $" + payData.AuthCode)));
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", "AMOUNT"),
                        new XAttribute("right", $"USD ${payment.Sum}")));
                markup.Add(
                    new XElement(
                        "pair",
                        new XAttribute("left", "Trans #" + payData.TransactionNumber),
                        new XAttribute("right", "Batch #" + payData.BatchNumber)));
            }

            return markup;
        }
    }
}
