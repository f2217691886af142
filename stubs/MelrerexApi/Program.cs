// Stand-in for the maker's licence API. It keeps registered devices in memory and always refuses a
// licence: verification never reports one as active, and a trial licence is never created.
// Start: dotnet run --project stubs/MelrerexApi --urls http://127.0.0.1:5088
using System.Collections.Concurrent;
using Melrerex.Shared;

var app = WebApplication.CreateBuilder(args).Build();
var devices = new ConcurrentDictionary<string, DeviceRegistrationRequest>();

app.MapPost("/api/devices/register", (DeviceRegistrationRequest request) =>
{
    devices[request.DeviceId] = request;
    return Results.Ok();
});

app.MapPost("/api/licenses/verify", (DeviceRegistrationRequest request) =>
    devices.ContainsKey(request.DeviceId)
        ? Results.Ok(new LicenseVerificationResponse(false, false, "", null, "cihaz kayitli, lisans yok"))
        : Results.NotFound());

app.MapPost("/api/licenses", (CreateLicenseRequest _) => Results.StatusCode(StatusCodes.Status403Forbidden));

app.Run();
