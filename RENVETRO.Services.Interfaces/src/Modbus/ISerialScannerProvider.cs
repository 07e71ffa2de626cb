/*
 * A serial-port scanner that lists existing ports and can stop scanning.
 */
using System.Collections.Generic;

namespace RENVETRO.Services.Interfaces.Modbus;

public interface ISerialScannerProvider : INewScannerProvider
{
	void StopScan();
	IEnumerable<string> GetExistingSerialPorts();
}
