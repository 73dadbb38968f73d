/*
 * Chip-card (EMV) values from a transaction response, kept as plain strings with no parsing or
 * validation here.
 */
namespace Clients.Dejavoo.Models
{
    public class EmvData
    {
        #region Public Properties

        public string ApplicationName { get; set; }
        public string AID { get; set; }
        public string TVR { get; set; }
        public string TSI { get; set; }
        public string IAD { get; set; }
        public string ARC { get; set; }

        #endregion Public Properties
    }
}
