/*
 * Request body shared by the sale, auth, return, void and tip-adjust calls and sent as JSON. The
 * logging extension removes its Authkey property from logged copies.
 */
namespace Clients.Dejavoo.Models
{
    public class DejavooBody
    {
        #region Public Constructors

        public DejavooBody()
        {
        }

        /// <summary>
        /// Sets only the listed fields, so MerchantNumber, CaptureSignature and GetExtendedData
        /// keep 0 and false, and the receipt fields keep "No".
        /// </summary>
        public DejavooBody(string tpn, string authkey, decimal amount, string referenceId,
            string invoiceNumber, decimal tipAmount = 0, string paymentType = "Credit")
        {
            Tpn = tpn;
            Authkey = authkey;
            Amount = amount;
            ReferenceId = referenceId;
            InvoiceNumber = invoiceNumber;
            TipAmount = tipAmount;
            PaymentType = paymentType;
        }

        #endregion Public Constructors

        #region Public Properties

        public decimal Amount { get; set; }
        public decimal TipAmount { get; set; }
        public string ReferenceId { get; set; }
        public string Tpn { get; set; }
        public string Authkey { get; set; }
        public int MerchantNumber { get; set; }
        public string InvoiceNumber { get; set; }
        public bool CaptureSignature { get; set; }
        public bool GetExtendedData { get; set; }
        /// <summary>
        /// The initializer and the constructor default both use "Credit", so both constructors
        /// start from the same payment type.
        /// </summary>
        public string PaymentType { get; set; } = "Credit";
        public string PrintReceipt { get; set; } = "No";
        public string GetReceipt { get; set; } = "No";
        public int SPInProxyTimeout { get; set; } = 720;

        #endregion Public Properties
    }
}
