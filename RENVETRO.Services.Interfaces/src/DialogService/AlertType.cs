/*
 * Four alert severities: success, error, info and warning.
 */
namespace RENVETRO.Services.Interfaces.DialogService;

public enum AlertType
{
    Success,
    Error,
    Info,
    Warning
}
