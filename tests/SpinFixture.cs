/*
 * Starts the payment server in-process once for the whole collection, on a port the OS picks, and
 * exposes its address for the clients in the tests.
 */
using Microsoft.AspNetCore.Builder;
using Spin;

namespace Tests;

/// <summary>The SPIn stand-in, started in-process on a free loopback port for the whole test run.</summary>
public sealed class SpinFixture : IAsyncLifetime
{
    public const string Tpn = "Z11TEST00001";
    public const string AuthKey = "test-auth-key";

    private WebApplication _app;

    public string Server { get; private set; }

    public async Task InitializeAsync()
    {
        // Terminal 0 gets the constants above. Tip 10%, tax 5% and card limit 1000 are the figures
        // the tests compute against.
        _app = SpinServer.Create([
            "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning",
            $"--Spin:Terminals:0:Tpn={Tpn}", $"--Spin:Terminals:0:AuthKey={AuthKey}",
            "--Spin:TipPercent=10", "--Spin:TaxPercent=5", "--Spin:CardLimit=1000"
        ]);
        await _app.StartAsync();
        // Read after start, once the bound address with its real port is known.
        Server = _app.Urls.First();
    }

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();
}

/// <summary>
/// Ties the collection name to the fixture, so every class marked with it shares one server.
/// </summary>
[CollectionDefinition("Spin")]
public class SpinCollection : ICollectionFixture<SpinFixture>;
