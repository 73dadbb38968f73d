/*
 * Settle result, carrying only the shared general response block.
 */
namespace Clients.Dejavoo.Models
{
    public class SettleResponseData
    {
        #region Public Properties

        public GeneralData GeneralResponse { get; set; }

        #endregion Public Properties
    }
}
