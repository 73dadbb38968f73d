/*
 * Exercises the payment and common clients directly against the in-process server from the shared
 * fixture, one request kind per test. Most tests use one client with a silent logger. The two
 * logging tests build their own client over a list-backed sink, to check that the reference ID is
 * logged and the auth key is not. Results are confirmed through the server's status list, which
 * holds every transaction from every test in the collection.
 */
using Clients.Dejavoo.Clients;
using Clients.Dejavoo.Models;
using Clients.Dejavoo.Models.Configs;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Tests;

/// <summary>
/// Shares the one server with the other classes in this collection, and tests in a collection don't
/// run in parallel with each other.
/// </summary>
[Collection("Spin")]
public class ClientTests(SpinFixture spin)
{
    private readonly PaymentClient _client = new(new DejavooClientConfig { Server = spin.Server }, Logger.None);

    /// <summary>
    /// A fresh GUID per call keeps every sale distinct on the shared server; only the auth key
    /// varies, for the rejection test.
    /// </summary>
    private static DejavooBody Body(decimal amount, string authKey = SpinFixture.AuthKey) =>
        new(SpinFixture.Tpn, authKey, amount, Guid.NewGuid().ToString(), "77");

    /// <summary>
    /// Asks for transactions 1 through 100000 to cover the whole history, then picks the one with
    /// the given reference ID; First throws if the server never recorded it.
    /// </summary>
    private ResponseData Listed(string referenceId) => _client.StatusList(new StatusListBody
    {
        Tpn = SpinFixture.Tpn, Authkey = SpinFixture.AuthKey, TransactionFromIndex = 1, TransactionToIndex = 100000
    }).Data.Transactions.First(item => item.ReferenceId == referenceId);

    [Fact]
    public void SaleIsApprovedAndStatusListShowsIt()
    {
        var log = new LogEvents();
        var sale = new PaymentClient(new DejavooClientConfig { Server = spin.Server }, log.Logger()).Sale(Body(20)).Data;

        Assert.Equal("0000", sale.GeneralResponse.StatusCode);
        // The fixture sets tip at 10% and tax at 5%, so a sale of 20 comes back as tip 2, tax 1
        // and total 20 + 2 + 1 = 23.
        Assert.Equal((20m, 2m, 1m, 23m), (sale.Amounts.Amount, sale.Amounts.TipAmount, sale.Amounts.TaxAmount, sale.Amounts.TotalAmount));
        Assert.Equal("1111", sale.CardData.Last4);
        Assert.Equal(sale.TransactionNumber, Listed(sale.ReferenceId).TransactionNumber);
        Assert.Contains(log, item => item.RenderMessage().Contains(sale.ReferenceId));
        Assert.DoesNotContain(log, item => item.RenderMessage().Contains(SpinFixture.AuthKey));
    }

    [Fact]
    public void AuthIsApproved()
    {
        var auth = _client.Auth(Body(15)).Data;

        Assert.Equal("0000", auth.GeneralResponse.StatusCode);
        Assert.False(string.IsNullOrEmpty(auth.AuthCode));
    }

    [Fact]
    public void ReturnIsApproved()
    {
        var refund = _client.Return(Body(12)).Data;

        Assert.Equal("0000", refund.GeneralResponse.StatusCode);
        Assert.Equal(12m, refund.Amounts.Amount);
    }

    [Fact]
    public void VoidMarksTheSaleVoided()
    {
        var sale = _client.Sale(Body(20)).Data;

        // Only the reference ID is needed to point the void at the sale just made.
        var voided = _client.Void(new DejavooBody { Tpn = SpinFixture.Tpn, Authkey = SpinFixture.AuthKey, ReferenceId = sale.ReferenceId });

        Assert.Equal("0000", voided.Data.GeneralResponse.StatusCode);
        Assert.True(Listed(sale.ReferenceId).Voided);
    }

    [Fact]
    public void TipAdjustSetsTheSaleTip()
    {
        var body = Body(20);
        _client.Sale(body);
        // The same body is reused so the adjustment carries the sale's reference ID.
        body.TipAmount = 7;

        var adjusted = _client.TipAdjust(body);

        Assert.Equal("0000", adjusted.Data.GeneralResponse.StatusCode);
        var amounts = Listed(body.ReferenceId).Amounts;
        // The new tip replaces the old 2: 20 + 7 + tax 1 gives 28.
        Assert.Equal((7m, 28m), (amounts.TipAmount, amounts.TotalAmount));
    }

    [Fact]
    public void SettleClosesTheBatch()
    {
        var before = _client.Sale(Body(5)).Data.BatchNumber;

        var settle = _client.Settle(new SettleBody { Tpn = SpinFixture.Tpn, Authkey = SpinFixture.AuthKey, ReferenceId = Guid.NewGuid().ToString() });

        Assert.Equal("0000", settle.Data.GeneralResponse.StatusCode);
        // Settling closes the batch, so a sale made afterwards reports the next batch number; both
        // numbers are compared as integers.
        Assert.Equal(int.Parse(before) + 1, int.Parse(_client.Sale(Body(5)).Data.BatchNumber));
    }

    [Fact]
    public void TerminalStatusIsOnline()
    {
        var log = new LogEvents();
        // This client takes the server per call rather than from a config.
        var status = new CommonClient(log.Logger()).TerminalStatus(spin.Server, SpinFixture.AuthKey, SpinFixture.Tpn);

        Assert.Equal(("0000", "Online"), (status.Data.GeneralResponse.StatusCode, status.Data.GeneralResponse.Message));
        Assert.Contains(log, item => item.RenderMessage().Contains("spin/v2/Common/TerminalStatus"));
        Assert.DoesNotContain(log, item => item.RenderMessage().Contains(SpinFixture.AuthKey));
    }

    /// <summary>
    /// Collects every event its logger writes, so the assertions can search the rendered messages.
    /// </summary>
    private sealed class LogEvents : List<LogEvent>, ILogEventSink
    {
        public ILogger Logger() => new LoggerConfiguration().WriteTo.Sink(this).CreateLogger();

        public void Emit(LogEvent logEvent) => Add(logEvent);
    }

    [Fact]
    public void WrongAuthKeyGetsAnErrorStatusCodeWithItsDetailedMessage()
    {
        var response = _client.Sale(Body(20, "wrong-key")).Data.GeneralResponse;

        Assert.NotEqual("0000", response.StatusCode);
        // A rejected request still yields response data, with the reason in the detailed message.
        Assert.Equal("Invalid auth key", response.DetailedMessage);
    }

    [Fact]
    public void ServerThatDoesNotAnswerGivesStatusCodeZero()
    {
        // Loopback port 1 is expected to refuse the connection.
        var client = new PaymentClient(new DejavooClientConfig { Server = "http://127.0.0.1:1" }, Logger.None);

        var response = client.Sale(Body(20));

        // The failure comes back as a response with status 0 and the caught exception, not as a
        // thrown exception.
        Assert.Equal(0, (int)response.StatusCode);
        Assert.NotNull(response.ErrorException);
    }
}
