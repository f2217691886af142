/*
 * Connects the SellaRia app to a licensing HTTP API and merges the API's answers with the local
 * licence state in MelrerexLicense. RegisterAndVerifyAsync posts one device request to a register
 * endpoint and then to a verify endpoint, and it either clears or syncs local activation based on
 * the reply. StartTrialAsync and ActivateKeyAsync each do their own step first and then call
 * RegisterAndVerifyAsync. They merge its result with the local outcome, so a local licence can
 * still count as active.
 */
using System.Net.Http.Json;
using System.IO;
using System.Text.Json;
using Melrerex.Shared;
using MelrerexLicenseCore;

namespace SellaRia;

public sealed class SellaRiaApiClient
{
    /// <summary>
    /// All instances share this client. The 4-second timeout makes an unreachable API fail fast
    /// into the catch blocks, which report offline or local mode instead of throwing.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(4) };
    private readonly string _baseUrl;

    public SellaRiaApiClient()
    {
        _baseUrl = LoadBaseUrl();
    }

    public async Task<MelrerexApiPingResult> RegisterAndVerifyAsync(string appVersion)
    {
        var deviceId = MelrerexLicense.GetDeviceId();
        var request = new DeviceRegistrationRequest(
            deviceId, "SellaRia", appVersion,
            Environment.MachineName,
            System.Runtime.InteropServices.RuntimeInformation.OSDescription,
            "MELREREX_DEVICE_ID_V1");

        try
        {
            // Verification is attempted only after registration returns a success status. A failed
            // registration returns Connected false and leaves local state untouched.
            using var registerResponse = await Http.PostAsJsonAsync(_baseUrl + "/api/devices/register", request);
            if (!registerResponse.IsSuccessStatusCode)
                return new MelrerexApiPingResult(false, deviceId, "API cihaz kaydi basarisiz.");

            using var verifyResponse = await Http.PostAsJsonAsync(_baseUrl + "/api/licenses/verify", request);
            if (!verifyResponse.IsSuccessStatusCode)
                return new MelrerexApiPingResult(false, deviceId, "API lisans kontrolu basarisiz.");

            var result = await verifyResponse.Content.ReadFromJsonAsync<LicenseVerificationResponse>();
            var active = result?.LicenseActive ?? false;
            // RemoteDisabled is checked first, so when it is true nothing is synced, whatever
            // LicenseActive says.
            if (result?.RemoteDisabled == true)
            {
                MelrerexLicense.ClearLocalActivation("SellaRia");
            }
            else if (active)
            {
                MelrerexLicense.SyncDashboardLicense("SellaRia", result!.LicenseModel, result.ExpiresAt);
            }
            var status = result is null
                ? "API cevap bos."
                : active ? "API: lisans aktif, lokal cihaz kaydi senkron" : $"API: {result.Status}";

            // Connected is true whenever both calls returned success statuses, even if the body
            // was null or the licence is inactive.
            return new MelrerexApiPingResult(true, deviceId, status, active);
        }
        catch
        {
            // Any exception, such as a timeout or unreadable JSON, is reported as offline with
            // LicenseActive false.
            return new MelrerexApiPingResult(false, deviceId, "API: offline, lokal mod");
        }
    }

    public async Task<MelrerexApiPingResult> StartTrialAsync(string fullName, string email, string phone, string appVersion)
    {
        var deviceId = MelrerexLicense.GetDeviceId();
        // The first argument falls back to the device id when the email is blank.
        var request = new CreateLicenseRequest(
            string.IsNullOrWhiteSpace(email) ? deviceId : email.Trim().ToLowerInvariant(),
            fullName.Trim(),
            email.Trim().ToLowerInvariant(),
            phone.Trim(),
            deviceId,
            MaxDevices: 1,
            TrialDays: 15,
            Plan: "TRIAL_15_DAYS");

        try
        {
            {
                using var response = await Http.PostAsJsonAsync(_baseUrl + "/api/licenses", request);
                if (!response.IsSuccessStatusCode)
                    return new MelrerexApiPingResult(false, deviceId, "API deneme lisansi olusturulamadi.");

                // The local trial starts only after the API accepts the creation. For example, if
                // verify then reports inactive but localOk is true, the merged result has
                // LicenseActive true and the awaiting-match status.
                var localOk = MelrerexLicense.StartTrialLocal(fullName, email, phone, "SellaRia");
                var sync = await RegisterAndVerifyAsync(appVersion);
                return sync with
                {
                    LicenseActive = sync.LicenseActive || localOk,
                    Status = localOk && !sync.LicenseActive ? "15 gun deneme basladi, API eslesmesi bekliyor." : sync.Status
                };
            }
        }
        catch
        {
            // Only exceptions reach this path; a non-success status code returns earlier without
            // starting a local trial.
            var localOk = MelrerexLicense.StartTrialLocal(fullName, email, phone, "SellaRia");
            return new MelrerexApiPingResult(localOk, deviceId, localOk ? "Lokal 15 gun deneme basladi." : "Kayit bilgileri gecersiz.", localOk);
        }
    }

    public async Task<MelrerexApiPingResult> ActivateKeyAsync(string licenseKey, string appVersion)
    {
        var deviceId = MelrerexLicense.GetDeviceId();
        // An invalid key returns here, before any network call is made.
        if (!MelrerexLicense.ActivateLocal(licenseKey, "SellaRia"))
            return new MelrerexApiPingResult(false, deviceId, "Lisans anahtari gecersiz.");

        var sync = await RegisterAndVerifyAsync(appVersion);
        var hasLocal = MelrerexLicense.HasUsableLicense("SellaRia");
        // When the sync did not connect, the result reports an active licence without consulting
        // hasLocal.
        if (!sync.Connected)
            return new MelrerexApiPingResult(true, deviceId, "Lokal lisans aktif, API offline.", true);

        return sync with
        {
            LicenseActive = sync.LicenseActive || hasLocal,
            Status = hasLocal && !sync.LicenseActive ? "Lokal lisans aktif, API eslesmesi bekliyor." : sync.Status
        };
    }

    private static string LoadBaseUrl()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "melrerex-api.json");
        if (File.Exists(path))
        {
            try
            {
                var config = JsonSerializer.Deserialize<ApiConfig>(File.ReadAllText(path));
                if (!string.IsNullOrWhiteSpace(config?.BaseUrl))
                    return config.BaseUrl.TrimEnd('/');
            }
            catch
            {
            }
        }

        // This default is used when the file is missing, fails to parse, or has a blank BaseUrl. A
        // configured URL has its trailing slashes trimmed so the endpoint paths join cleanly.
        return "http://127.0.0.1:5088";
    }

    private sealed class ApiConfig
    {
        public string BaseUrl { get; set; } = "";
    }
}

/// <summary>
/// The with-expressions above copy this record and override LicenseActive and Status.
/// </summary>
public sealed record MelrerexApiPingResult(
    bool Connected,
    string DeviceId,
    string Status,
    bool LicenseActive = false);
