/*
 * A network scanner that also lists the existing subnetworks and reports whether a given IP range
 * is local.
 */
using System.Collections.Generic;
using Utils;
using RENVETRO.DataModels.Config;

namespace RENVETRO.Services.Interfaces.Modbus;

public interface INetScannerProvider : IScannerProvider
{
    IEnumerable<string> GetExistentSubNetworks();

    bool IsSubNetLocal(string ipRange);
}
