/*
 * Scan settings; exposes only the attempt count, as a byte.
 */
namespace RENVETRO.Services.Interfaces.Connection;

public interface IScanConfig
{
    byte Attempts { get; }
}
