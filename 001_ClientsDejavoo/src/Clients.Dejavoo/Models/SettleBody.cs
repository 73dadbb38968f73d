/*
 * Settle request body; unlike the payment body, its GetReceipt is a bool, and SettlementType
 * defaults to "Close".
 */
namespace Clients.Dejavoo.Models
{
    public class SettleBody
    {
        #region Public Properties

        public string ReferenceId { get; set; }
        public string Tpn { get; set; }
        public string Authkey { get; set; }
        public bool GetReceipt { get; set; }
        public string SettlementType { get; set; } = "Close";
        public int SPInProxyTimeout { get; set; } = 720;

        #endregion Public Properties
    }
}
