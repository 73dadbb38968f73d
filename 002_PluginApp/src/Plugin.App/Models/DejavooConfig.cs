/*
 * Configuration shape: the server address and the list of terminals.
 */
namespace Plugin.App.Models
{
    public class DejavooConfig
    {
        public string Server { get; set; }

        public DejavooTerminal[] Terminals { get; set; }
    }
}
