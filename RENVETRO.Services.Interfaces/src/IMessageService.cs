namespace RENVETRO.Services.Interfaces;

/// <summary>
/// Supplies a single message string to callers.
/// </summary>
public interface IMessageService
{
    string GetMessage();
}
