// USB host stand-in: plays AldeliaUsbHost.exe, the program RENVETRO's USB transport (RENVETRO.UsbTransport) starts to reach an
// ALDELIA meter over USB, with the meter stand-in's registers behind it as the one attached meter.
//
// Start (RENVETRO does this itself, from the folder it runs in): AldeliaUsbHost.exe \\.\pipe\<name>
//   It serves the pipe <name> (on Linux a Unix socket in the temporary folder, as .NET names pipes there), one client
//   after another and several at once, and ends by itself once no client has been connected for a second (5 seconds
//   after its start, before the first client).
//   The meter's registers come from the register file named by the environment variable ALDELIA_USB_METER, or else
//   PM130P.registers beside the program (format: stubs/MeterStandIn/Program.cs). The meter is attached as USB
//   product 0x0010 of vendor 0x1204 and answers Modbus RTU as unit 1.
//
// Pipe protocol (as the client in RENVETRO.UsbTransport speaks it), each message [u32 LE length][tag][seq][payload], length = 2 +
// payload, answered once with the request's seq: 0x81 OK [u32 LE status][data] or 0x82 ERROR [u32 LE status].
//   0x01 INIT [u16 vid][u16 pid]: status 0 when the meter matches (pid 0 = any product), else non-zero
//   0x02 WRITE [u32 pipe][Modbus RTU request]: the meter handles it; data [u32 bytes written]
//   0x03 READ [u32 pipe][u32 max]: data [u32 n][n bytes of the reply]; with no reply pending, ERROR 0x20000015
//        (transfer timeout), as the meter stays silent for another unit or a broken request
//   0x04 RESET_PIPE [u32 pipe]: drops the pending reply       0x05 SET_TIMEOUT [u32 ms]
//   0x06 IS_CONNECTED: data [u8 1 after a matching INIT, else 0]   0x07 UNINIT   0x08 HEARTBEAT
//   0x09 LIST_DEVICES: data [u32 count][count x (u16 pid, u16 0, u32 0)] (the stand-in has no USB serial number)
using AldeliaUsbHost;
using MeterStandIn;

const string PipePrefix = @"\\.\pipe\";
if (args.Length != 1)
{
    Console.Error.WriteLine(@"usage: AldeliaUsbHost.exe \\.\pipe\<name>");
    return 2;
}

var pipeName = args[0].StartsWith(PipePrefix, StringComparison.OrdinalIgnoreCase) ? args[0][PipePrefix.Length..] : args[0];
var registerFile = Environment.GetEnvironmentVariable("ALDELIA_USB_METER")
                   ?? Path.Combine(AppContext.BaseDirectory, "PM130P.registers");

await new UsbHost(new ModbusRtuSlave(Meter.Load(registerFile))).RunAsync(pipeName, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(1));
return 0;
