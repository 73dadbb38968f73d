// Calls one Clients.Dejavoo method against a SPIn server and prints what it answered:
//   SERVER status|settle TPN AUTHKEY
//   SERVER sale|auth|return TPN AUTHKEY AMOUNT INVOICE [TIP]
//   SERVER void|tipadjust TPN AUTHKEY REFERENCE_ID [TIP]
//   SERVER statuslist TPN AUTHKEY FROM TO
using System;
using System.Globalization;
using Clients.Dejavoo.Clients;
using Clients.Dejavoo.Models;
using Clients.Dejavoo.Models.Configs;
using Newtonsoft.Json;
using RestSharp;
using Serilog;

// Reads SERVER, COMMAND, TPN and AUTHKEY from the command line and points a PaymentClient at
// SERVER. It then runs the one client call that COMMAND names and prints the HTTP status, the
// error message and the response data as indented JSON, leaving out null fields. It returns 1 when
// fewer than four arguments are given or the command is unknown. Otherwise it returns 0, whatever
// the server answered.
if (args.Length < 4)
{
    Console.WriteLine("Usage: SERVER COMMAND TPN AUTHKEY [ARGS...]");
    return 1;
}

// Lower-casing the command lets SALE or Sale match the cases below, while the TPN and the key keep
// their case.
var (server, command, tpn, authKey) = (args[0], args[1].ToLowerInvariant(), args[2], args[3]);
var logger = new LoggerConfiguration().CreateLogger();
var paymentClient = new PaymentClient(new DejavooClientConfig { Server = server }, logger);
// A number that is not given reads as 0. InvariantCulture makes the dot the decimal point on any
// machine, so 12.50 parses as twelve and a half.
decimal Number(int index) => index < args.Length ? decimal.Parse(args[index], CultureInfo.InvariantCulture) : 0;
// Each payment gets a fresh GUID as its reference id. AMOUNT is at args 4, INVOICE at 5 and the
// optional TIP at 6.
DejavooBody Payment() => new DejavooBody(tpn, authKey, Number(4), Guid.NewGuid().ToString(), args[5], Number(6));
DejavooBody Reference() => new DejavooBody { Tpn = tpn, Authkey = authKey, ReferenceId = args[4], TipAmount = Number(5) };

switch (command)
{
    case "status": Print(new CommonClient(logger).TerminalStatus(server, authKey, tpn)); break;
    case "sale": Print(paymentClient.Sale(Payment())); break;
    case "auth": Print(paymentClient.Auth(Payment())); break;
    case "return": Print(paymentClient.Return(Payment())); break;
    case "void": Print(paymentClient.Void(Reference())); break;
    case "tipadjust": Print(paymentClient.TipAdjust(Reference())); break;
    case "statuslist":
        // The int casts drop any fraction, so FROM 10.9 becomes index 10.
        Print(paymentClient.StatusList(new StatusListBody
        {
            Tpn = tpn, Authkey = authKey, TransactionFromIndex = (int)Number(4), TransactionToIndex = (int)Number(5)
        }));
        break;
    case "settle": Print(paymentClient.Settle(new SettleBody { Tpn = tpn, Authkey = authKey, ReferenceId = Guid.NewGuid().ToString() })); break;
    default:
        Console.WriteLine($"Unknown command {command}");
        return 1;
}

return 0;

static void Print<T>(RestResponse<T> response)
{
    Console.WriteLine($"HTTP {(int)response.StatusCode} {response.StatusCode} {response.ErrorMessage}");
    Console.WriteLine(JsonConvert.SerializeObject(response.Data, Formatting.Indented,
        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
}
