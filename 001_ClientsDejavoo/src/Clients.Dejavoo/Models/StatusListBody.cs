/*
 * Status-list request body that selects transactions by a from and to index pair, with the same
 * payment type default as the payment body.
 */
namespace Clients.Dejavoo.Models
{
    public class StatusListBody
    {
        #region Public Properties

        public int TransactionFromIndex { get; set; }
        public int TransactionToIndex { get; set; }
        public string Tpn { get; set; }
        public string Authkey { get; set; }
        public string PaymentType { get; set; } = "Credit";
        public int SPInProxyTimeout { get; set; } = 720;

        #endregion Public Properties
    }
}
