/*
 * Finds the host payment types that belong to this plug-in's card, tip and tax processors by
 * comparing each type's payment system key with the processor's SystemKey. It also reads the
 * terminal data that a payment item keeps as JSON. A payment without readable data gives null, not
 * an error.
 */
using System.Linq;
using Newtonsoft.Json;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Processors;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Services
{
    public class DejavooPaymentsTypeService : IDejavooPaymentsTypeService
    {
        private readonly IOperationService _operationService;

        public DejavooPaymentsTypeService(IOperationService operationService)
        {
            _operationService = operationService;
        }

        public IPaymentType GetCardType() => GetTypeBySystemKey(DejavooCardPaymentProcessor.SystemKey);

        public IPaymentType GetTipsType() => GetTypeBySystemKey(DejavooTipPaymentProcessor.SystemKey);

        public IPaymentType GetTaxType() => GetTypeBySystemKey(DejavooTaxPaymentProcessor.SystemKey);

        public DejavooPayData GetPayData(IPaymentItem payment)
        {
            // External payments keep the JSON in CustomData, card payments in the CardNumber
            // field. Any other kind, or no additional data at all, gives null.
            var json = payment.AdditionalData switch
            {
                ExternalPaymentItemAdditionalData external => external.CustomData,
                CardPaymentItemAdditionalData card => card.CardNumber,
                _ => null
            };
            if (string.IsNullOrWhiteSpace(json))
                return null;

            // Only JSON errors are caught. A plain card number in CardNumber fails to parse and
            // gives null, so such a payment counts as having no terminal data.
            try
            {
                return json.GetObjectFromJson<DejavooPayData>();
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The first type whose key matches wins, and the result is null when none matches. The
        /// host's type list is fetched again on every call.
        /// </summary>
        private IPaymentType GetTypeBySystemKey(string systemKey) =>
            _operationService.GetPaymentTypes().FirstOrDefault(type => _operationService.GetPaymentSystemKey(type) == systemKey);
    }
}
