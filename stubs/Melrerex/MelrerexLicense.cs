// Stand-in for the maker's licence core (MelrerexLicenseCore), shared by its programs. It keeps one
// local licence record for the whole suite in the user's local application data folder. It holds
// no key scheme: no licence key is accepted, so only the 15-day trial or a licence that the API
// confirmed unlocks a program.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MelrerexLicenseCore;

public static class MelrerexLicense
{
    private const int TrialDays = 15;

    /// <summary>
    /// The suite's local record. Model is null while no licence is in force; TrialEndsAt stays set
    /// once this device had its trial, so a trial is never started twice.
    /// </summary>
    private sealed record LocalLicense(string App, string? Model, DateTime? ExpiresAt, DateTime? TrialEndsAt);

    private static string StatePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melrerex", "license.json");

    public static string GetDeviceId()
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
        return "MRX-" + Convert.ToHexString(hash, 0, 8);
    }

    public static bool StartTrialLocal(string fullName, string email, string phone, string app)
    {
        if (string.IsNullOrWhiteSpace(fullName) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(phone) || !email.Contains('@'))
            return false;
        if (Load() is { TrialEndsAt: not null })
            return HasUsableLicense(app);

        var endsAt = DateTime.UtcNow.AddDays(TrialDays);
        Save(new LocalLicense(app, "TRIAL_15_DAYS", endsAt, endsAt));
        return true;
    }

    public static bool HasUsableLicense(string app) =>
        Load() is { Model: not null } state && (state.ExpiresAt is null || state.ExpiresAt > DateTime.UtcNow);

    public static bool ActivateLocal(string licenseKey, string app) => false;

    public static void SyncDashboardLicense(string app, string model, DateTime? expiresAt) =>
        Save(new LocalLicense(app, model, expiresAt, Load()?.TrialEndsAt));

    public static void ClearLocalActivation(string app)
    {
        if (Load() is { } state)
            Save(state with { App = app, Model = null, ExpiresAt = null });
    }

    private static LocalLicense? Load()
    {
        try
        {
            return File.Exists(StatePath) ? JsonSerializer.Deserialize<LocalLicense>(File.ReadAllText(StatePath)) : null;
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            return null;
        }
    }

    private static void Save(LocalLicense state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(StatePath)!);
        File.WriteAllText(StatePath, JsonSerializer.Serialize(state));
    }
}
