/*
 * Host and result codes plus messages, shared by payment, settle and status-list responses; the
 * codes are strings, so compare them as text.
 */
namespace Clients.Dejavoo.Models
{
    public class GeneralData
    {
        #region Public Properties

        public string HostResponseCode { get; set; }
        public string HostResponseMessage { get; set; }
        public string ResultCode { get; set; }
        public string StatusCode { get; set; }
        public string Message { get; set; }
        public string DetailedMessage { get; set; }

        #endregion Public Properties
    }
}
