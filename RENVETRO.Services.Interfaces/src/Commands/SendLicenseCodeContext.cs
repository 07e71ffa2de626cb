/*
 * Bundles the descriptor, seed and code parameters, license code and authorising password for a
 * license-code send; only ErrorMessage can be set after construction.
 */
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.DB;
using System.Security;

namespace RENVETRO.Services.Interfaces.Commands;

public sealed class SendLicenseCodeContext
{
    public required ConnectionDescriptor Descriptor { get; init; }

    public required Parameter SeedParameter { get; init; }

    public required Parameter CodeParameter { get; init; }

    public required ulong LicenseCode { get; init; }

    public required SecureString AuthorizationPassword { get; init; }

    public string? ErrorMessage { get; set; }
}
