/*
 * Looks up the host payment types of the card, tip and tax processors, and reads a payment item's
 * terminal data.
 */
using Plugin.App.Models;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    public interface IDejavooPaymentsTypeService
    {
        IPaymentType GetCardType();

        IPaymentType GetTipsType();

        IPaymentType GetTaxType();

        DejavooPayData GetPayData(IPaymentItem payment);
    }
}
