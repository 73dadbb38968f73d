// Stand-in for the Dejavoo SPIn cloud and its payment terminal: the terminals, the card that they read and
// their transactions, kept in memory.
using Clients.Dejavoo.Models;

namespace Spin;

public class SpinSettings
{
    public List<SpinTerminal> Terminals { get; set; } = new();
    public string CardType { get; set; } = "VISA";
    public string First4 { get; set; } = "4111";
    public string Last4 { get; set; } = "1111";
    public decimal TipPercent { get; set; }
    public decimal TaxPercent { get; set; }
    public decimal? CardLimit { get; set; }
}

public class SpinTerminal
{
    public string Tpn { get; set; } = "";
    public string AuthKey { get; set; } = "";
}

public class SpinTerminals(SpinSettings settings)
{
    private readonly object _sync = new();
    private readonly Dictionary<string, List<ResponseData>> _transactions = new();
    private readonly Dictionary<string, int> _batches = new();

    public object Sale(DejavooBody body) => Execute(body.Tpn, body.Authkey, transactions =>
    {
        // A real card's issuer decides the approval, but here CardLimit caps it. With a limit of
        // 30, a sale of 50 approves 30 with code 0001 Partial Approval. With no limit set, the
        // full amount is approved.
        var amount = Math.Min(body.Amount, settings.CardLimit ?? body.Amount);
        var tip = body.TipAmount > 0 ? body.TipAmount : Percent(amount, settings.TipPercent);
        return Add(transactions, body, amount, tip, Percent(amount, settings.TaxPercent), amount < body.Amount
            ? Response("0001", "Partial Approval", $"Approved {amount} of {body.Amount}: card limit reached")
            : Response("0000", "Approved", "Approved"));
    });

    public object Return(DejavooBody body) => Execute(body.Tpn, body.Authkey, transactions =>
        Add(transactions, body, body.Amount, 0, 0, Response("0000", "Approved", "Return approved")));

    public object Void(DejavooBody body) => Find(body, sale => sale.Voided = true);

    public object TipAdjust(DejavooBody body) => Find(body, sale =>
    {
        sale.Amounts.TipAmount = body.TipAmount;
        sale.Amounts.TotalAmount = sale.Amounts.Amount + sale.Amounts.TipAmount + sale.Amounts.TaxAmount;
    });

    public object StatusList(StatusListBody body) => Execute(body.Tpn, body.Authkey, transactions =>
    {
        var from = Math.Max(body.TransactionFromIndex, 1);
        return new StatusListResponseData
        {
            Transactions = transactions.Skip(from - 1).Take(Math.Max(body.TransactionToIndex - from + 1, 0)).ToArray(),
            GeneralResponse = Response("0000", "Success", $"{transactions.Count} transactions")
        };
    });

    public object Settle(SettleBody body) => Execute(body.Tpn, body.Authkey, _ =>
    {
        var batch = Batch(body.Tpn);
        _batches[body.Tpn] = batch + 1;
        return new SettleResponseData { GeneralResponse = Response("0000", "Approved", $"Batch {batch} closed") };
    });

    public object TerminalStatus(string tpn, string authKey) => Execute(tpn, authKey, _ =>
        new ResponseData { GeneralResponse = Response("0000", "Online", "Online") });

    private object Find(DejavooBody body, Action<ResponseData> change) => Execute(body.Tpn, body.Authkey, transactions =>
    {
        var sale = transactions.FirstOrDefault(item => item.ReferenceId == body.ReferenceId);
        if (sale == null)
            return Error($"Transaction {body.ReferenceId} not found");
        change(sale);
        return sale;
    });

    private object Execute(string tpn, string authKey, Func<List<ResponseData>, object> action)
    {
        var terminal = settings.Terminals.FirstOrDefault(item => item.Tpn == tpn);
        if (terminal == null)
            return Error($"Terminal {tpn} not found");
        if (terminal.AuthKey != authKey)
            return Error("Invalid auth key");

        lock (_sync)
        {
            if (!_transactions.TryGetValue(tpn, out var transactions))
                _transactions[tpn] = transactions = new List<ResponseData>();
            return action(transactions);
        }
    }

    private ResponseData Add(List<ResponseData> transactions, DejavooBody body, decimal amount, decimal tip, decimal tax, GeneralData response)
    {
        // Every transaction gets the same card, taken from the settings, and a random six-digit
        // auth code. A real terminal reports the card it read and the issuer's code.
        var transaction = new ResponseData
        {
            PaymentType = body.PaymentType,
            ReferenceId = body.ReferenceId,
            InvoiceNumber = body.InvoiceNumber,
            AuthCode = Random.Shared.Next(100000, 1000000).ToString(),
            TransactionNumber = (transactions.Count + 1).ToString(),
            BatchNumber = Batch(body.Tpn).ToString(),
            Amounts = new AmountsData { Amount = amount, TipAmount = tip, TaxAmount = tax, TotalAmount = amount + tip + tax },
            CardData = new CardData { CardType = settings.CardType, First4 = settings.First4, Last4 = settings.Last4, EntryType = "Chip" },
            GeneralResponse = response
        };
        transactions.Add(transaction);
        return transaction;
    }

    private int Batch(string tpn) => _batches.TryGetValue(tpn, out var batch) ? batch : 1;

    private static decimal Percent(decimal amount, decimal percent) => Math.Round(amount * percent / 100, 2);

    private static GeneralData Response(string statusCode, string message, string detailedMessage) =>
        new() { ResultCode = statusCode == "0000" ? "0" : "1", StatusCode = statusCode, Message = message, DetailedMessage = detailedMessage };

    private static ResponseData Error(string detailedMessage) =>
        new() { GeneralResponse = new GeneralData { ResultCode = "2", StatusCode = "1001", Message = "Error", DetailedMessage = detailedMessage } };
}
