/*
 * Input for the authorization dialog, where the session length must be given while the title,
 * token and remember option have defaults.
 */
namespace RENVETRO.Services.Interfaces.DialogService;
public sealed class AuthorizationDialogRequest
{
    public string Title { get; init; } = "Write Changes to Device?";
    public required int SessionDurationMinutes { get; init; }
    public string Token { get; init; } = "";
    public bool ShowRememberOption { get; init; } = true;
    public string? ErrorMessage { get; init; }

    public string? Message { get; init; }
    public bool ShowBackButton { get; init; }
}
