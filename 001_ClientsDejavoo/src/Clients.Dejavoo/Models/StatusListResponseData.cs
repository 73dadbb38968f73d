/*
 * Status-list result: an array of per-transaction responses plus the general response block.
 */
namespace Clients.Dejavoo.Models
{
    public class StatusListResponseData
    {
        #region Public Properties

        public ResponseData[] Transactions { get; set; }
        public GeneralData GeneralResponse { get; set; }

        #endregion Public Properties
    }
}
