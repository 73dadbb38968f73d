/*
 * Contract for the payment operations: five of them share one body and response model, while
 * StatusList and Settle each use their own request and response types.
 */
using Clients.Dejavoo.Models;
using RestSharp;

namespace Clients.Dejavoo.Interfaces
{
    public interface IPaymentClient
    {
        #region Public Methods

        RestResponse<ResponseData> Auth(DejavooBody body);

        RestResponse<ResponseData> TipAdjust(DejavooBody body);

        RestResponse<ResponseData> Return(DejavooBody body);

        RestResponse<ResponseData> Void(DejavooBody body);

        RestResponse<ResponseData> Sale(DejavooBody body);

        RestResponse<StatusListResponseData> StatusList(StatusListBody body);

        RestResponse<SettleResponseData> Settle(SettleBody body);

        #endregion Public Methods
    }
}
