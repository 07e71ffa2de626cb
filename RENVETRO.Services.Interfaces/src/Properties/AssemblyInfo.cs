using System.Runtime.CompilerServices;

// The scanners in these assemblies set the internal members of NewScannerProvider and DeviceScanInfo.
[assembly: InternalsVisibleTo("RENVETRO.SerialTransport")]
[assembly: InternalsVisibleTo("RENVETRO.UsbTransport")]
