/*
 * Per-model IEC 61850 policy: gate requirement, license-read support by feature variant, and the
 * firmware-version parameter name.
 */
namespace RENVETRO.Services.Interfaces.License;

public interface IIec61850SupportPolicy
{
    string FirmwareVersionParameterName { get; }

    bool RequiresGate(string modelName);

    bool SupportsLicenseRead(string modelName, ushort featureVariant);
}
