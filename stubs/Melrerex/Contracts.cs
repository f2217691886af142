// Stand-in for the maker's Melrerex.Shared library: the request and response records that the
// licence API and its client exchange as JSON. Only the members that SellaRia uses are here.
namespace Melrerex.Shared;

public sealed record DeviceRegistrationRequest(
    string DeviceId,
    string AppName,
    string AppVersion,
    string MachineName,
    string OsDescription,
    string DeviceIdScheme);

public sealed record CreateLicenseRequest(
    string CustomerKey,
    string FullName,
    string Email,
    string Phone,
    string DeviceId,
    int MaxDevices,
    int TrialDays,
    string Plan);

public sealed record LicenseVerificationResponse(
    bool LicenseActive,
    bool RemoteDisabled,
    string LicenseModel,
    DateTime? ExpiresAt,
    string Status);
