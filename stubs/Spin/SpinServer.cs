// Stand-in for the Dejavoo SPIn cloud and its payment terminal: serves the routes that Clients.Dejavoo calls.
using Clients.Dejavoo.Models;
using Microsoft.AspNetCore.Mvc;

namespace Spin;

public static class SpinServer
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton(builder.Configuration.GetSection("Spin").Get<SpinSettings>() ?? new SpinSettings());
        builder.Services.AddSingleton<SpinTerminals>();
        var app = builder.Build();

        app.MapPost("v2/Payment/Sale", (DejavooBody body, SpinTerminals terminals) => terminals.Sale(body));
        // Auth is served by the same handler as Sale, so an authorization is recorded as an
        // approved sale; on a real terminal an authorization is a hold, not a completed sale.
        app.MapPost("v2/Payment/Auth", (DejavooBody body, SpinTerminals terminals) => terminals.Sale(body));
        app.MapPost("v2/Payment/Return", (DejavooBody body, SpinTerminals terminals) => terminals.Return(body));
        app.MapPost("v2/Payment/Void", (DejavooBody body, SpinTerminals terminals) => terminals.Void(body));
        app.MapPost("v2/Payment/TipAdjust", (DejavooBody body, SpinTerminals terminals) => terminals.TipAdjust(body));
        app.MapPost("v2/Payment/StatusList", (StatusListBody body, SpinTerminals terminals) => terminals.StatusList(body));
        app.MapPost("v2/Payment/Settle", (SettleBody body, SpinTerminals terminals) => terminals.Settle(body));
        app.MapPost("spin/v2/Common/TerminalStatus", ([FromQuery(Name = "request.tpn")] string tpn,
            [FromQuery(Name = "request.authkey")] string authKey, SpinTerminals terminals) => terminals.TerminalStatus(tpn, authKey));
        return app;
    }

    public static void Main(string[] args) => Create(args).Run();
}
