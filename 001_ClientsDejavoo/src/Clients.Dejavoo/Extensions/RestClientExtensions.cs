/*
 * Wraps RestSharp calls with timing, structured Serilog logging, retry and caching. The two
 * Execute overloads time a call, turn any thrown exception into a response carrying ErrorException
 * and ErrorMessage, and log through ExecuteToLog in their finally block. SafeExecute layers a
 * Polly fixed-delay retry over Execute. CachedExecute stores a result in an IAppCache and drops
 * the entry again when the response was not successful. ExecuteToLog removes an Authkey property
 * from JSON bodies before logging and picks the log level from the outcome.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using RestSharp;
using LazyCache;
using Newtonsoft.Json.Linq;

namespace Clients.Dejavoo.Extensions
{
    internal static class RestClientExtensions
    {
        #region Private Methods

        /// <summary>
        /// Serializes the body to a new JObject and removes the property named exactly "Authkey",
        /// case included, which matches the body models. Only this copy is logged; the body itself
        /// is not changed, and a null body yields null.
        /// </summary>
        private static object WithoutAuthkey(object body)
        {
            if (body == null)
                return null;
            var json = JObject.FromObject(body);
            json.Remove("Authkey");
            return json.ToObject<Dictionary<string, object>>();
        }

        /// <summary>
        /// Any failure while shaping or writing the log entry is itself logged and swallowed, so
        /// logging does not break the request path it runs in.
        /// </summary>
        private static void ExecuteToLog(RestClient client, RestRequest request, RestResponse response, ILogger logger, Stopwatch stopwatch)
        {
            try
            {
                // Only GetOrPost parameters and headers are listed, so query-string values added
                // with AddQueryParameter do not appear. With no RequestBody parameter,
                // FirstOrDefault gives a default tuple whose Item2 is null.
                var loggedRequest = new
                {
                    Resource = request.Resource,
                    Parameters = request.Parameters?.Where(i => i.Type == ParameterType.GetOrPost)
                        .Select(item => (item.Name, item.Value)),
                    Headers = request.Parameters?.Where(i => i.Type == ParameterType.HttpHeader)
                        .Select(item => (item.Name, item.Value)),
                    Body = WithoutAuthkey(request.Parameters?.Where(i => i.Type == ParameterType.RequestBody)
                        .Select(item => (item.Name, item.Value))
                        .FirstOrDefault().Item2)
                };
                var loggedResponse = new
                {
                    Elapsed = stopwatch.Elapsed,
                    StatusCode = response?.StatusCode,
                    Content = response?.Content,
                    ErrorMessage = response?.ErrorMessage,
                    ResponseUri = response?.ResponseUri?.GetLeftPart(UriPartial.Path)
                };

                // A missing response logs only the method and path, a failed one logs at Error,
                // and a successful one logs at Information with the full request and response
                // details.
                if (response == null)
                {
                    logger?.Error("{Method} {AbsolutePath} failed.", request.Method, client.BuildUri(request).AbsolutePath);
                }
                else if (response.ErrorException != null || !response.IsSuccessful)
                {
                    // This is an exact type match: a timeout logs a short message with no details,
                    // while any other exception type takes the detailed branch.
                    if (response.ErrorException?.GetType() == typeof(TaskCanceledException))
                        logger.Error("{Method} {AbsolutePath} failed: Response timed out.", request.Method, client.BuildUri(request).AbsolutePath);
                    else
                        logger.Error(response.ErrorException, "{Method} {AbsolutePath} failed.\n{@Request}\n{@Response}", request.Method, client.BuildUri(request).AbsolutePath,
                             loggedRequest, loggedResponse);
                }
                else
                    logger?.Information(response.ErrorException, "{Method} {AbsolutePath}\n{@Request}\n{@Response}", request.Method, client.BuildUri(request).AbsolutePath,
                        loggedRequest, loggedResponse);
            }
            catch (Exception ex)
            {
                logger?.Error(ex, ex.Message);
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// The result is assigned inside the return expression, so finally sees the same response
        /// the caller gets, whether it came from RestSharp or from the catch. The stopwatch stops
        /// before logging.
        /// </summary>
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            RestResponse<T> response = null;
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return response = client.Execute<T>(request);
            }
            catch (Exception ex)
            {
                // The synthesized response leaves StatusCode at 0, which SafeExecute treats as
                // retryable.
                return response = new RestResponse<T>()
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }

        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            if (request == null)
                throw new ArgumentNullException(nameof(request));
            var stopwatch = Stopwatch.StartNew();
            RestResponse response = null;
            try
            {
                return response = client.Execute(request, CancellationToken.None);
            }
            catch (Exception ex)
            {
                return response = new RestResponse()
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }

        /// <summary>
        /// Retries while the result has StatusCode 0 or an ErrorException, with a fixed
        /// sleepSeconds wait between tries. With the defaults 5 and 1, that is up to 6 logged calls
        /// and 5 seconds of blocking sleep. When retries run out, the last failed response is
        /// returned.
        /// </summary>
        public static RestResponse<T> SafeExecute<T>(this RestClient client, RestRequest request, ILogger logger, int retryCount = 5, int sleepSeconds = 1) where T : class
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));
            return Policy
                .HandleResult<RestResponse<T>>(item => item.StatusCode == 0)
                .OrResult(item => item.ErrorException != null)
                .WaitAndRetry(retryCount, item => TimeSpan.FromSeconds(sleepSeconds), (restResponse, timeSpan, retryNumber, context) =>
                {
                    logger.Information("Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}", restResponse.Result.StatusCode,
                        timeSpan, retryNumber, restResponse.Result.ResponseUri?.GetLeftPart(UriPartial.Path), restResponse.Result.Content);
                }).Execute(() => client.Execute<T>(request, logger));
        }

        /// <summary>
        /// Unlike the generic overload, only StatusCode 0 triggers a retry; a response with an
        /// ErrorException and a nonzero status returns at once.
        /// </summary>
        public static RestResponse SafeExecute(this RestClient client, RestRequest request, ILogger logger, int retryCount = 5, int sleepSeconds = 1)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));
            return Policy
                .HandleResult<RestResponse>(item => item.StatusCode == 0)
                .WaitAndRetry(retryCount, item => TimeSpan.FromSeconds(sleepSeconds), (restResponse, timeSpan, retryNumber, context) =>
                {
                    logger.Information("Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}",
                        restResponse.Result.StatusCode, timeSpan, retryNumber, restResponse.Result.ResponseUri?.GetLeftPart(UriPartial.Path), restResponse.Result.Content);
                }).Execute(() => client.Execute(request, logger));
        }

        /// <summary>
        /// The key joins the resource with the sum of the parameter values' hash codes as long, so
        /// resource "v2/Payment/Sale" with hash codes 10 and -3 gives "v2/Payment/Sale-7". The sum
        /// ignores order, and a parameter with a null Value throws. A set expires becomes an
        /// absolute expiry of now plus that span. Without a logger, the plain RestSharp Execute
        /// runs unlogged.
        /// </summary>
        public static RestResponse<T> CachedExecute<T>(this RestClient client, RestRequest request, ILogger logger, IAppCache appCache, TimeSpan? expires = null) where T : class
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));
            //Cache key creation
            var cacheKey = string.Format("{0}-{1}", request.Resource, request.Parameters?.Sum(item => (long)item.Value.GetHashCode()));
            RestResponse<T> response = null;

            //Add or get from cache
            if (!expires.HasValue)
                response = appCache.GetOrAdd(cacheKey,
                    () => logger != null ? client.Execute<T>(request, logger) : client.Execute<T>(request));
            else
                response = appCache.GetOrAdd(cacheKey, () => logger != null ? client.Execute<T>(request, logger) : client.Execute<T>(request), DateTimeOffset.Now.AddSeconds(expires.Value.TotalSeconds));

            //Check response
            if (!response.IsSuccessful)
                appCache.Remove(cacheKey);
            // A failed response is still returned to this caller, but its cache entry was removed
            // above, so the next call with the same key sends the request again.
            return response;
        }

        #endregion Public Methods
    }
}
