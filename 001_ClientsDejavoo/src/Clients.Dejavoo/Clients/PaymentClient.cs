/*
 * Sends payment operations to one server as JSON POSTs, each to its own fixed route with a
 * 5-second timeout. The constructor builds a single RestClient from the configured server and
 * keeps it for the instance's lifetime, so every method shares its base address and serializer.
 * Sale, Auth, Return, Void and TipAdjust all take the same body type and return the same response
 * model, while StatusList and Settle have their own body and response types. Every call goes
 * through the logging Execute extension, which catches exceptions and returns them inside the
 * response, so callers must check ErrorException and IsSuccessful rather than rely on try/catch.
 */
using Clients.Dejavoo.Extensions;
using Clients.Dejavoo.Interfaces;
using Clients.Dejavoo.Models;
using Clients.Dejavoo.Models.Configs;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using System;
using System.Net;

namespace Clients.Dejavoo.Clients
{
    public sealed class PaymentClient : IPaymentClient
    {
        #region Private Fields

        /// <summary>
        /// Routes are relative to the configured server address and, unlike the terminal status
        /// route, carry no spin/ prefix.
        /// </summary>
        private const string AuthRoute = "v2/Payment/Auth";
        private const string TipAdjustRoute = "v2/Payment/TipAdjust";
        private const string ReturnRoute = "v2/Payment/Return";
        private const string VoidRoute = "v2/Payment/Void";
        private const string SaleRoute = "v2/Payment/Sale";
        private const string StatusListRoute = "v2/Payment/StatusList";
        private const string SettleRoute = "v2/Payment/Settle";
        private readonly ILogger _logger;
        private readonly DejavooClientConfig _config;
        /// <summary>
        /// Created once in the constructor from the Server string, so changing config.Server
        /// afterwards has no effect on this instance.
        /// </summary>
        private readonly RestClient _client;

        #endregion Private Fields

        #region Public Constructors

        public PaymentClient(DejavooClientConfig config, ILogger logger)
        {
            _config = config;
            _logger = logger;
            // This process-wide setting is applied before the client exists and changes behaviour
            // for all ServicePoint connections in the process, not only this client's.
            ServicePointManager.UseNagleAlgorithm = false;
            _client = new RestClient(_config.Server);
            // Makes AddJsonBody and response deserialization use Newtonsoft.Json for every request
            // this client sends.
            _client.UseNewtonsoftJson();
        }

        #endregion Public Constructors

        #region Public Methods

        public RestResponse<SettleResponseData> Settle(SettleBody body)
        {
            // RestRequest.Timeout takes milliseconds here, so 5 seconds becomes 5000; every method
            // repeats this value.
            var timeOut = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;
            var request = new RestRequest(SettleRoute, method: Method.Post)
            {
                Timeout = timeOut
            }.AddJsonBody(body)
                .AddHeader("Content-Type", "application/json");

            return _client.Execute<SettleResponseData>(request, _logger);
        }

        public RestResponse<ResponseData> Auth(DejavooBody body)
        {
            var timeOut = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;

            var request = new RestRequest(AuthRoute, method: Method.Post)
            {
                Timeout = timeOut
            }.AddJsonBody(body)
                .AddHeader("Content-Type", "application/json");

            return _client.Execute<ResponseData>(request, _logger);
        }

        public RestResponse<ResponseData> TipAdjust(DejavooBody body)
        {
            var timeOut = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;

            var request = new RestRequest(TipAdjustRoute, method: Method.Post)
            {
                Timeout = timeOut
            }.AddJsonBody(body)
                .AddHeader("Content-Type", "application/json");

            return _client.Execute<ResponseData>(request, _logger);
        }

        public RestResponse<ResponseData> Return(DejavooBody body)
        {
            var timeOut = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;

            var request = new RestRequest(ReturnRoute, method: Method.Post)
            {
                Timeout = timeOut
            }.AddJsonBody(body)
                .AddHeader("Content-Type", "application/json");

            return _client.Execute<ResponseData>(request, _logger);
        }

        public RestResponse<ResponseData> Void(DejavooBody body)
        {
            var timeOut = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;

            var request = new RestRequest(VoidRoute, method: Method.Post)
            {
                Timeout = timeOut
            }.AddJsonBody(body)
                .AddHeader("Content-Type", "application/json");

            return _client.Execute<ResponseData>(request, _logger);
        }

        public RestResponse<ResponseData> Sale(DejavooBody body)
        {
            var timeOut = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;

            var request = new RestRequest(SaleRoute, method: Method.Post)
            {
                Timeout = timeOut
            }.AddJsonBody(body)
                .AddHeader("Content-Type", "application/json");

            return _client.Execute<ResponseData>(request, _logger);
        }

        /// <summary>
        /// Posts the index range from the body and deserializes the transaction list, where each
        /// entry uses the same model as a single payment response.
        /// </summary>
        public RestResponse<StatusListResponseData> StatusList(StatusListBody body)
        {
            var timeOut = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;

            var request = new RestRequest(StatusListRoute, method: Method.Post)
            {
                Timeout = timeOut
            }.AddJsonBody(body)
                .AddHeader("Content-Type", "application/json");

            return _client.Execute<StatusListResponseData>(request, _logger);
        }

        #endregion Public Methods
    }
}
