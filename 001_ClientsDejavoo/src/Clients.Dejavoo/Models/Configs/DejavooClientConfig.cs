/*
 * Holds the base server address that PaymentClient passes to its RestClient.
 */
namespace Clients.Dejavoo.Models.Configs
{
    public class DejavooClientConfig
    {
        #region Public Properties

        public string Server { get; set; }

        #endregion Public Properties
    }
}
