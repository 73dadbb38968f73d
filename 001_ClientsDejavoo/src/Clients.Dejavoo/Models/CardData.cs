/*
 * Card details from a transaction response, all kept as strings, including the expiration date, so
 * no format is parsed or checked here.
 */
namespace Clients.Dejavoo.Models {

    public class CardData {
        #region Public Properties

        public string CardType { get; set; }
        public string EntryType { get; set; }
        public string Last4 { get; set; }
        public string First4 { get; set; }
        public string ExpirationDate { get; set; }
        public string Name { get; set; }

        #endregion Public Properties
    }
}
