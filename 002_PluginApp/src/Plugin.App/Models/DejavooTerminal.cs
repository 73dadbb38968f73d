/*
 * One terminal's TPN, auth key and merchant number, plus an IsMain flag.
 */
namespace Plugin.App.Models
{
    public class DejavooTerminal
    {
        public string Tpn { get; set; }

        public string AuthKey { get; set; }

        public int MerchantNumber { get; set; }

        public bool IsMain { get; set; }
    }
}
