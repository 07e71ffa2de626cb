/*
 * Three ways an authorization dialog can close: confirmed, cancelled, or back.
 */
namespace RENVETRO.Services.Interfaces.DialogService;

public enum AuthorizationDialogOutcome
{
    Confirmed,
    Cancelled,
    Back
}
