/*
 * Result of a single payment operation, also used for each entry of a status list. The nested
 * objects stay null when the JSON omits them, so check them before dereferencing.
 */
namespace Clients.Dejavoo.Models
{
    public class ResponseData
    {
        #region Public Properties

        public string PaymentType { get; set; }
        public string AuthCode { get; set; }
        public string ReferenceId { get; set; }
        public string InvoiceNumber { get; set; }
        public string SerialNumber { get; set; }
        public string BatchNumber { get; set; }
        public string TransactionNumber { get; set; }
        public string Signature { get; set; }
        public string IPosToken { get; set; }
        public string RRN { get; set; }
        /// <summary>
        /// Stays false when the response does not include it.
        /// </summary>
        public bool Voided { get; set; }
        public AmountsData Amounts { get; set; }
        public GeneralData GeneralResponse { get; set; }
        public CardData CardData { get; set; }
        public EmvData EmvData { get; set; }
        public ReceiptsData Receipts { get; set; }

        #endregion Public Properties
    }
}
