/*
 * Queries a terminal's status by POSTing to a fixed route on a server passed per call, sending the
 * two identifiers as query parameters rather than in a JSON body. Each call builds and disposes
 * its own RestClient and runs the request through the logging Execute extension, so failures come
 * back as responses instead of exceptions.
 */
using Clients.Dejavoo.Extensions;
using Clients.Dejavoo.Interfaces;
using Clients.Dejavoo.Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using System;
using System.Net;

namespace Clients.Dejavoo.Clients
{
    public sealed class CommonClient : ICommonClient
    {
        #region Private Fields

        private const string TerminalStatusRoute = "spin/v2/Common/TerminalStatus";
        private readonly ILogger _logger;

        #endregion Private Fields

        #region Public Constructors

        public CommonClient(ILogger logger)
        {
            _logger = logger;
        }

        #endregion Public Constructors

        #region Public Methods

        public RestResponse<ResponseData> TerminalStatus(string server, string authKey, string tpn)
        {
            // This switch is static and process-wide: it reaches every ServicePoint connection
            // made afterwards, not just this client's, and it is reassigned on each call.
            ServicePointManager.UseNagleAlgorithm = false;

            using (var client = new RestClient(server))
            {
                client.UseNewtonsoftJson();
                var timeOut = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;

                var request = new RestRequest(TerminalStatusRoute, method: Method.Post)
                {
                    Timeout = timeOut
                }.AddQueryParameter("request.tpn", tpn)
                    .AddQueryParameter("request.authkey", authKey)
                    .AddHeader("Content-Type", "application/json");

                return client.Execute<ResponseData>(request, _logger);
            }
        }

        #endregion Public Methods
    }
}
