/*
 * Drives the plug-in through an in-memory front. Each test writes a config file into its own
 * temporary folder and builds the plug-in against static context that points at that folder and
 * the front. It then adds orders, pays, returns, closes, prints cheques or presses the button, and
 * checks the server, the order and the printed output. The server's transaction list is shared by
 * every test in the collection, so checks pick transactions by reference ID or invoice number, or
 * compare counts and the newest entries. Work the plug-in does on its own is awaited by polling.
 */
using System.Xml.Serialization;
using Clients.Dejavoo.Clients;
using Clients.Dejavoo.Models;
using Clients.Dejavoo.Models.Configs;
using FrontHost.InMemory;
using Plugin.App;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Serilog.Core;

namespace Tests;

/// <summary>The plug-in as iikoFront runs it: DejavooPlugin on the in-memory FrontHost, with the SPIn stand-in as its server.</summary>
[Collection("Spin")]
public sealed class PluginTests : IDisposable
{
    /// <summary>
    /// Supplied as the front's only input text; the tip-adjust test expects this value as the new
    /// tip.
    /// </summary>
    private const decimal AdjustedTip = 5;

    private readonly SpinFixture _spin;
    private readonly PaymentClient _client;
    /// <summary>
    /// A new folder per test instance keeps config and log files apart; Dispose deletes it with its
    /// contents.
    /// </summary>
    private readonly string _configs = Directory.CreateTempSubdirectory("dejavoo-").FullName;
    /// <summary>
    /// Collects everything the front prints, such as slips and error text, for the assertions.
    /// </summary>
    private readonly StringWriter _output = new();
    private readonly FrontOperations _front;

    public PluginTests(SpinFixture spin)
    {
        _spin = spin;
        _client = new PaymentClient(new DejavooClientConfig { Server = spin.Server }, Logger.None);
        _front = new FrontOperations(new StringReader(AdjustedTip.ToString()), _output);
    }

    public void Dispose() => Directory.Delete(_configs, true);

    private DejavooPlugin Plugin()
    {
        // The context is static, so it is set to this test's front and folder before the plug-in
        // is constructed.
        PluginContext.Operations = _front;
        PluginContext.Integration = new FrontIntegration(_configs);
        return new DejavooPlugin();
    }

    private DejavooPlugin Start(string authKey = SpinFixture.AuthKey, bool isMain = true, string server = null)
    {
        // The file is written and closed before the plug-in is built. It holds one terminal whose
        // auth key, main flag and server each test can choose.
        using (var stream = File.Create(Path.Combine(_configs, "dejavoo_config.xml")))
            new XmlSerializer(typeof(DejavooConfig)).Serialize(stream, new DejavooConfig
            {
                Server = server ?? _spin.Server,
                Terminals = [new DejavooTerminal { Tpn = SpinFixture.Tpn, AuthKey = authKey, MerchantNumber = 1, IsMain = isMain }]
            });
        return Plugin();
    }

    /// <summary>
    /// Returns every transaction on the shared server, including those made by other tests.
    /// </summary>
    private ResponseData[] Transactions() => _client.StatusList(new StatusListBody
    {
        Tpn = SpinFixture.Tpn, Authkey = SpinFixture.AuthKey, TransactionFromIndex = 1, TransactionToIndex = 100000
    }).Data.Transactions;

    /// <summary>
    /// Makes a sale directly on the server, outside the plug-in, with the order number as invoice,
    /// as if it had been run at the terminal.
    /// </summary>
    private ResponseData SaleOnTerminal(decimal amount, int invoice) =>
        _client.Sale(new DejavooBody(SpinFixture.Tpn, SpinFixture.AuthKey, amount, Guid.NewGuid().ToString(), invoice.ToString())).Data;

    private static DejavooPayData PayData(IPaymentItem item) =>
        ((ExternalPaymentItemAdditionalData)item.AdditionalData).CustomData.GetObjectFromJson<DejavooPayData>();

    /// <summary>
    /// Polls for up to 20 seconds and fails the test if the condition never holds.
    /// </summary>
    private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(20)));

    [Fact]
    public void CardPaySellsOnTheMainTerminalKeepsThePayDataAndAddsTipAndTaxDonations()
    {
        using var plugin = Start();
        var order = _front.AddOrder(1, 20, false);

        var item = _front.Pay(1, "card", 20);

        var payData = PayData(item);
        // The reference ID is the payment item's ID, and tip 2 and tax 1 are the fixture's 10% and
        // 5% of 20.
        Assert.Equal((item.Id.ToString(), 20m, 2m, 1m, "1111"), (payData.ReferenceId, payData.Amount, payData.Tip, payData.Tax, payData.Last4));
        // Order number 1 travels to the server as the invoice number.
        Assert.Contains(Transactions(), sale => sale.ReferenceId == item.Id.ToString() && sale.InvoiceNumber == "1");
        Assert.Equal([("Dejavoo Tip", 2m), ("Dejavoo Tax", 1m)], order.Donations.Select(donation => (donation.Type.Name, donation.Sum)));
        // The log file is read while the plug-in still has it open, which is why shared read-write
        // access is needed.
        using var log = new StreamReader(new FileStream(Directory.GetFiles(Path.Combine(_configs, "logs")).Single(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        var logged = log.ReadToEnd();
        Assert.Contains(item.Id.ToString(), logged);
        Assert.DoesNotContain(SpinFixture.AuthKey, logged);
    }

    [Fact]
    public void ClosingAnOrderWhosePaymentCarriesPayDataMakesNoNewSale()
    {
        var order = _front.AddOrder(502, 30, true);
        // The invoice carries the order number, so the plug-in matches this sale to order 502 when
        // it starts.
        SaleOnTerminal(30, 502);
        using var plugin = Start();
        // Two donations, tip and tax, show that the plug-in has pulled the sale into the order.
        WaitFor(() => order.Donations.Count == 2);
        var before = Transactions().Length;

        _front.Close(502);

        Assert.Equal(OrderStatus.Closed, order.Status);
        Assert.False(((PaymentItem)Assert.Single(order.Payments)).IsPreliminary);
        // An unchanged transaction count shows that closing reused the existing payment instead of
        // charging again.
        Assert.Equal(before, Transactions().Length);
    }

    [Fact]
    public void ReturnRefundsOnTheTerminalAndDeletesTheTipAndTaxDonations()
    {
        using var plugin = Start();
        var order = _front.AddOrder(1, 20, false);
        var item = _front.Pay(1, "card", 20);

        _front.Return(1);

        // Tests run one at a time, so the newest transaction is the refund. It has a new reference
        // ID but keeps the order's invoice number.
        var refund = Transactions().Last();
        Assert.Equal(("0000", "1", 20m), (refund.GeneralResponse.StatusCode, refund.InvoiceNumber, refund.Amounts.Amount));
        Assert.NotEqual(item.Id.ToString(), refund.ReferenceId);
        Assert.Empty(order.Payments);
        Assert.Empty(order.Donations);
    }

    [Fact]
    public void TipAndTaxCannotBeAddedByHand()
    {
        using var plugin = Start();
        var order = _front.AddOrder(1, 20, false);

        foreach (var kind in new[] { "tip", "tax" })
            Assert.Equal("Данный тип оплаты не может быть добавлен вручную.", Assert.Throws<PaymentActionFailedException>(() => _front.Pay(1, kind, 1)).Message);
        Assert.Empty(order.Payments);
    }

    [Fact]
    public void ConfigurationDefaultsAreWrittenOnFirstStartThenTheEditedFileIsRead()
    {
        // With no config file present, the first start writes the defaults and a base copy.
        // Disposing releases this plug-in before Start replaces the file.
        Plugin().Dispose();

        var written = File.ReadAllText(Path.Combine(_configs, "dejavoo_config.xml"));
        var defaults = (DejavooConfig)new XmlSerializer(typeof(DejavooConfig)).Deserialize(new StringReader(written));
        Assert.Equal("https://api.spinpos.net", defaults.Server);
        Assert.Empty(defaults.Terminals);
        // The base copy has the same text as the written defaults.
        Assert.Equal(File.ReadAllText(Path.Combine(_configs, "base.dejavoo_config.xml")), written);

        // A second plug-in reads the file written by Start and sells successfully.
        using var plugin = Start();
        _front.AddOrder(1, 20, false);
        var item = _front.Pay(1, "card", 20);
        Assert.Equal("0000", Transactions().Single(sale => sale.ReferenceId == item.Id.ToString()).GeneralResponse.StatusCode);
    }

    [Fact]
    public void PayFailsWithoutAMainTerminal()
    {
        // The only terminal is not main, so payment has no terminal to use.
        using var plugin = Start(isMain: false);
        var order = _front.AddOrder(1, 20, false);

        Assert.Equal("Не настроен платежный терминал.", Assert.Throws<PaymentActionFailedException>(() => _front.Pay(1, "card", 20)).Message);
        Assert.Empty(order.Payments);
    }

    [Fact]
    public void DeclinedSaleFailsWithTheTerminalsDetailedMessageOnTheSlip()
    {
        using var plugin = Start(authKey: "wrong-key");
        _front.AddOrder(1, 20, false);

        var error = Assert.Throws<PaymentActionFailedException>(() => _front.Pay(1, "card", 20));

        Assert.Contains("Invalid auth key", error.Message);
        // The terminal's slip, in upper case, is printed even though the payment fails.
        Assert.Contains("INVALID AUTH KEY", _output.ToString());
    }

    [Fact]
    public void PayFailsWhenTheTerminalDoesNotAnswer()
    {
        using var plugin = Start(server: "http://127.0.0.1:1");
        _front.AddOrder(1, 20, false);

        Assert.Equal("Не удалось получить ответ от платежного терминала.", Assert.Throws<PaymentActionFailedException>(() => _front.Pay(1, "card", 20)).Message);
    }

    [Fact]
    public void PartialApprovalIsReturnedAndFails()
    {
        using var plugin = Start();
        // 2000 is above the fixture's CardLimit of 1000, and the server approves only part of it,
        // with status 0001.
        var order = _front.AddOrder(1, 2000, false);

        var error = Assert.Throws<PaymentActionFailedException>(() => _front.Pay(1, "card", 2000));

        Assert.Contains("частичная оплата", error.Message);
        var partial = Transactions().Last(item => item.InvoiceNumber == "1" && item.GeneralResponse.StatusCode == "0001");
        // The approved part is reversed under the same reference ID for the same amount, and no
        // payment stays on the order.
        var reversal = Transactions().Last(item => item.ReferenceId == partial.ReferenceId);
        Assert.Equal(("0000", partial.Amounts.Amount), (reversal.GeneralResponse.StatusCode, reversal.Amounts.Amount));
        Assert.Empty(order.Payments);
    }

    [Fact]
    public void TipWithoutATipTypeFails()
    {
        // The type is removed before start, so the tip donation has no payment type to use.
        _front.PaymentTypes.RemoveAll(type => type.Name == "Dejavoo Tip");
        using var plugin = Start();
        _front.AddOrder(1, 20, false);

        Assert.Equal("Не настроен тип оплаты (для чаевых или налога).", Assert.Throws<PaymentActionFailedException>(() => _front.Pay(1, "card", 20)).Message);
    }

    [Fact]
    public void RemotePayPullsTerminalSalesIntoTheDeliveryOrderOnce()
    {
        // Order 501 matches the invoice of the terminal sale made below.
        var order = _front.AddOrder(501, 30, true);
        var sale = SaleOnTerminal(30, 501);

        using (Start())
            WaitFor(() => order.Payments.Count == 1);

        var item = (PaymentItem)Assert.Single(order.Payments);
        Assert.Equal((true, 30m, sale.ReferenceId), (item.IsPreliminary, item.Sum, PayData(item).ReferenceId));
        // Tip 3 and tax 1.5 are 10% and 5% of 30.
        Assert.Equal([("Dejavoo Tip", 3m), ("Dejavoo Tax", 1.5m)], order.Donations.Select(donation => (donation.Type.Name, donation.Sum)));

        var second = SaleOnTerminal(10, 501);
        using (Start())
            WaitFor(() => order.Payments.Count > 1);

        // The first sale appears once, ahead of the second, so a restart does not import an
        // already imported sale again.
        Assert.Equal([sale.ReferenceId, second.ReferenceId], order.Payments.Select(payment => PayData(payment).ReferenceId));
    }

    [Fact]
    public void DejavooSlipsArePrintedAfterTheCheque()
    {
        using var plugin = Start();
        _front.AddOrder(1, 20, false);
        var item = _front.Pay(1, "card", 20);
        _front.AddOrder(2, 20, false);

        // Order 2 has no card payment, so its cheque prints no slip.
        _front.Cheque(2);
        Assert.DoesNotContain("RefID", _output.ToString());

        _front.Cheque(1);
        Assert.Contains($"RefID:{item.Id}", _output.ToString());
        Assert.Contains($"APPROVAL ${PayData(item).AuthCode}", _output.ToString());
    }

    [Fact]
    public void TipAdjustSetsTheTerminalTipUpdatesTheDonationAndPrintsTheSlip()
    {
        using var plugin = Start();
        var order = _front.AddOrder(1, 20, false);
        var item = _front.Pay(1, "card", 20);

        // Pressing the button on order 1 adjusts its card sale's tip to the value given as input.
        _front.PressButton(1);

        Assert.Equal(AdjustedTip, Transactions().Single(sale => sale.ReferenceId == item.Id.ToString()).Amounts.TipAmount);
        Assert.Equal(AdjustedTip, order.Donations.Single(donation => donation.Type.Name == "Dejavoo Tip").Sum);
        Assert.Contains($"RefID:{item.Id}", _output.ToString());
    }

    [Fact]
    public void TipAdjustButtonFailsOnAnOrderWithoutADejavooPayment()
    {
        using var plugin = Start();
        _front.AddOrder(1, 20, false);

        var error = Assert.Throws<PaymentActionFailedException>(() => _front.PressButton(1));

        // The failure text is also printed on the front's output.
        Assert.Contains(error.Message, _output.ToString());
    }
}
