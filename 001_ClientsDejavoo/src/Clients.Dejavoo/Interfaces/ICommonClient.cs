/*
 * Contract for the terminal status query, which takes the server, key and terminal identifier on
 * each call.
 */
using Clients.Dejavoo.Models;
using RestSharp;

namespace Clients.Dejavoo.Interfaces
{
    public interface ICommonClient
    {
        #region Public Methods

        RestResponse<ResponseData> TerminalStatus(string server, string authKey, string tpn);

        #endregion Public Methods
    }
}
