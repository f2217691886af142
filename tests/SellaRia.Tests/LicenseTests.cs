/*
 * Drives the licence client against two addresses: the local licence API program, which the class
 * fixture starts once and reaches at its BaseUrl, and a loopback port where nothing listens. Each
 * test writes its address into melrerex-api.json, creates a client, and checks the returned status
 * and the local record that MelrerexLicense reads.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MelrerexLicenseCore;
using SellaRia;
using Xunit;

namespace SellaRia.Tests;

/// <summary>
/// Starts the licence API stand-in on a free loopback port for the tests that need it running.
/// </summary>
public sealed class ApiStandIn : IDisposable
{
    private readonly Process _process;

    public ApiStandIn()
    {
        BaseUrl = "http://127.0.0.1:" + LicenseTests.FreePort();
        // The program is started from the test output folder, so MelrerexApi.dll must be copied
        // there.
        _process = Process.Start(new ProcessStartInfo("dotnet", $"MelrerexApi.dll --urls {BaseUrl}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            UseShellExecute = false,
            RedirectStandardOutput = true
        })!;
        // Reading output asynchronously keeps the redirected pipe drained, so the program's
        // logging cannot fill it and stall the process.
        _process.BeginOutputReadLine();
        var port = new Uri(BaseUrl).Port;
        // Tries a TCP connect every 100 ms for up to 30 seconds. The first connect that succeeds
        // returns, and the loop stops early if the process exits.
        for (var waited = Stopwatch.StartNew(); waited.Elapsed < TimeSpan.FromSeconds(30) && !_process.HasExited; Thread.Sleep(100))
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException)
            {
            }
        }
        throw new InvalidOperationException("The licence API stand-in did not start.");
    }

    public string BaseUrl { get; }

    public void Dispose()
    {
        // Passing true ends the whole process tree, not only the dotnet host.
        _process.Kill(true);
        _process.Dispose();
    }
}

/// <summary>
/// The licence screen's jobs through SellaRiaApiClient, as the program calls it. Each test gets its
/// own local application data folder, so no test touches the user's real licence record or sees
/// another test's trial.
/// </summary>
public sealed class LicenseTests : IClassFixture<ApiStandIn>, IDisposable
{
    private readonly ApiStandIn _api;
    private readonly string _dataHome = Directory.CreateTempSubdirectory("sellaria-tests-").FullName;

    public LicenseTests(ApiStandIn api)
    {
        _api = api;
        // On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME, so StatePath falls under
        // _dataHome. The variable is process-wide.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
    }

    public void Dispose() => Directory.Delete(_dataHome, true);

    internal static int FreePort()
    {
        // Port 0 lets the OS pick a free port. Once Stop returns nothing listens there, which
        // OfflineClient relies on.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Points the client's melrerex-api.json setting at the given address and creates the client.
    /// </summary>
    private static SellaRiaApiClient ClientFor(string baseUrl)
    {
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "melrerex-api.json"), $"{{\"BaseUrl\":\"{baseUrl}\"}}");
        return new SellaRiaApiClient();
    }

    private static SellaRiaApiClient OfflineClient() => ClientFor("http://127.0.0.1:" + FreePort());

    [Fact]
    public async Task TrialWithApiOfflineStartsLocallyAndUnlocks()
    {
        // The mixed-case email with a trailing space still passes, because StartTrialLocal only
        // requires non-blank values and an '@'.
        var result = await OfflineClient().StartTrialAsync("Ayse Yilmaz", "Ayse@Example.com ", "0500 111 22 33", "2.6.1");

        Assert.True(result.LicenseActive);
        Assert.Equal("Lokal 15 gun deneme basladi.", result.Status);
        Assert.True(MelrerexLicense.HasUsableLicense("SellaRia"));
    }

    /// <summary>
    /// Each row fails one check in StartTrialLocal: first a blank name, then an email without '@'.
    /// </summary>
    [Theory]
    [InlineData("", "ayse@example.com", "0500 111 22 33")]
    [InlineData("Ayse Yilmaz", "ayse.example.com", "0500 111 22 33")]
    public async Task TrialWithInvalidDetailsStaysLocked(string fullName, string email, string phone)
    {
        var result = await OfflineClient().StartTrialAsync(fullName, email, phone, "2.6.1");

        Assert.False(result.LicenseActive);
        Assert.Equal("Kayit bilgileri gecersiz.", result.Status);
        Assert.False(MelrerexLicense.HasUsableLicense("SellaRia"));
    }

    [Fact]
    public async Task TrialIsNeverStartedTwiceAfterItWasCleared()
    {
        var client = OfflineClient();
        Assert.True((await client.StartTrialAsync("Ayse Yilmaz", "ayse@example.com", "0500 111 22 33", "2.6.1")).LicenseActive);
        // Clearing nulls Model but keeps TrialEndsAt, so the second StartTrialLocal returns
        // HasUsableLicense, which is false without a model.
        MelrerexLicense.ClearLocalActivation("SellaRia");

        var again = await client.StartTrialAsync("Ayse Yilmaz", "ayse@example.com", "0500 111 22 33", "2.6.1");

        Assert.False(again.LicenseActive);
        Assert.False(MelrerexLicense.HasUsableLicense("SellaRia"));
    }

    [Fact]
    public async Task LicenseKeyIsRefusedAndStaysLocked()
    {
        // ActivateLocal returns false for every key.
        var result = await ClientFor(_api.BaseUrl).ActivateKeyAsync("SELLA-1234-5678-9ABC", "2.6.1");

        Assert.False(result.LicenseActive);
        Assert.Equal("Lisans anahtari gecersiz.", result.Status);
        Assert.False(MelrerexLicense.HasUsableLicense("SellaRia"));
    }

    [Fact]
    public async Task ApiCheckReportsTheDeviceUnlicensed()
    {
        var result = await ClientFor(_api.BaseUrl).RegisterAndVerifyAsync("2.6.1");

        Assert.True(result.Connected);
        Assert.False(result.LicenseActive);
        // The API answers verify with this status only for a registered device, so the result also
        // shows that registration succeeded first.
        Assert.Equal("API: cihaz kayitli, lisans yok", result.Status);
        Assert.Equal(MelrerexLicense.GetDeviceId(), result.DeviceId);
    }

    [Fact]
    public async Task ApiCheckWithNothingListeningFallsBackToLocalMode()
    {
        var result = await OfflineClient().RegisterAndVerifyAsync("2.6.1");

        Assert.False(result.Connected);
        Assert.Equal("API: offline, lokal mod", result.Status);
    }

    [Fact]
    public async Task TrialRefusedByRunningApiRecordsNoLocalTrial()
    {
        var result = await ClientFor(_api.BaseUrl).StartTrialAsync("Ayse Yilmaz", "ayse@example.com", "0500 111 22 33", "2.6.1");

        Assert.False(result.LicenseActive);
        Assert.Equal("API deneme lisansi olusturulamadi.", result.Status);
        Assert.False(MelrerexLicense.HasUsableLicense("SellaRia"));
        // The API answers licence creation with 403. The absent license.json shows that no local
        // trial was written in its place.
        Assert.False(File.Exists(Path.Combine(_dataHome, "Melrerex", "license.json")));
    }
}
