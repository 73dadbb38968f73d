/*
 * Printing contract: an error slip for a terminal response, the before-cheque result built from
 * payments, and a tip-adjust cheque.
 */
using System.Collections.Generic;
using Clients.Dejavoo.Models;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    public interface IDejavooPrintService
    {
        void ErrorPrint(ResponseData responseData, string description);

        BeforeDoCheckActionResult GetOfflinePayment(IEnumerable<IPaymentItem> payments);

        void PrintAdjustTipCheque(IPaymentItem paymentItem);
    }
}
