/*
 * Customer and merchant receipt content returned with a transaction response, kept as strings.
 */
namespace Clients.Dejavoo.Models
{
    public class ReceiptsData
    {
        #region Public Properties

        public string Customer { get; set; }
        public string Merchant { get; set; }

        #endregion Public Properties
    }
}
