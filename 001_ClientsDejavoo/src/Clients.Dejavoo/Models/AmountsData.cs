/*
 * Monetary amounts of a transaction response; each is a decimal that stays 0 when absent from the
 * JSON.
 */
namespace Clients.Dejavoo.Models
{
    public class AmountsData
    {
        #region Public Properties

        public decimal TotalAmount { get; set; }
        public decimal Amount { get; set; }
        public decimal TipAmount { get; set; }
        public decimal FeeAmount { get; set; }
        public decimal TaxAmount { get; set; }

        #endregion Public Properties
    }
}
