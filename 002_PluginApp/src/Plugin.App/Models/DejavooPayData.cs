using Clients.Dejavoo.Models;

namespace Plugin.App.Models
{
    /// <summary>
    /// A terminal payment as it is kept in the payment item's additional data.
    /// </summary>
    public class DejavooPayData
    {
        public decimal Amount { get; set; }

        public decimal Tip { get; set; }

        public decimal Tax { get; set; }

        public string Last4 { get; set; }

        public string CardType { get; set; }

        public string AuthCode { get; set; }

        public string BatchNumber { get; set; }

        public string PaymentType { get; set; }

        public string ReferenceId { get; set; }

        public string TransactionNumber { get; set; }

        /// <summary>
        /// This is the original sale request. Return and TipAdjust reuse it, so it carries the TPN
        /// and auth key. Cancel replaces its ReferenceId.
        /// </summary>
        public DejavooBody CreateBody { get; set; }
    }
}
