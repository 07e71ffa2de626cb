// Meter stand-in: plays an energy meter for RENVETRO on this machine. It is a Modbus slave serving holding
// registers from a register file, over Modbus TCP and/or Modbus RTU on a serial port (e.g. one end of a
// pseudo-terminal pair made with `socat -d -d pty,raw,echo=0 pty,raw,echo=0`).
//
// Start:
//   dotnet run --project stubs/MeterStandIn -- <register-file> [--address 127.0.0.1] [--port 502]
//       [--serial /dev/pts/N [--baud 19200] [--parity None|Even|Odd] [--databits 8]] [--unit 1]
//   Modbus TCP is served on address:port (127.0.0.1:502 by default) and answers every unit id;
//   with --serial, Modbus RTU is served on that port as well and answers only its own unit id (--unit).
//   --port 0 serves no TCP. Stop with Ctrl+C.
//
// Register file (plain text, one entry a line; '#' starts a comment; blank lines are skipped):
//   <address> = <value> <value> ...   values fill consecutive registers from <address> (decimal addresses):
//       123  0x1F  -1                 one 16-bit word each (a negative number is its two's complement, -1 = 0xFFFF)
//       u32:123456  i32:-5            a 32-bit value in two words, low word first (as the program reads them)
//       u64:...  i64:...              a 64-bit value in four words, low word first
//       "PM130P"                      ASCII text, two characters a word, first character in the low byte,
//                                     an odd length padded with NUL
//   password = <int>                  the meter's password (a 32-bit number); without it writes need no password
//   auth = <address>                  the authorization register: two words read as one 32-bit number
//   logs = <file> <position> <reset> <count> <instruction> <window start> <window end>
//                                     the data-log registers (see DataLogFiles.cs): writing a log number to <file>
//                                     selects that log; <position> reads/sets its read position (<position>+1 a
//                                     section number, kept as written), writing <reset> sets
//                                     it to 0; <count> reads its number of records; <window start>..<window end> read
//                                     the record at the position; writing 1 to <instruction> deletes the log's records
//                                     (needs the password, the others do not)
//   log <n> = <value> <value> ...     one record of data log n (values as above), appended to the log in file order
// Example:
//   auth = 44378
//   password = 1234
//   100 = "PM130P"                    # registers 100..102
//   200 = u32:240315 u32:93005        # a packed date (yyMMdd) and time (HHmmss)
//
// Behaviour: a read or write touching an address the file does not name is refused with exception 2
// (illegal data address); other function codes than 3 and 16 get exception 1. While a password is set and not
// given, the authorization register reads -1 and writes to other registers are refused with exception 3
// (illegal data value). Writing the password to the authorization register unlocks the meter (it then reads 0);
// writing anything else, such as -1, locks it again. Writes change the registers in memory only.
using System.IO.Ports;
using System.Net;
using MeterStandIn;

if (args.Length == 0 || args[0].StartsWith("--", StringComparison.Ordinal))
{
    Console.Error.WriteLine("usage: MeterStandIn <register-file> [--address 127.0.0.1] [--port 502] [--serial PATH [--baud 19200] [--parity None] [--databits 8]] [--unit 1]");
    return 2;
}

var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (var i = 1; i + 1 < args.Length; i += 2)
{
    options[args[i].TrimStart('-')] = args[i + 1];
}

string Option(string name, string fallback) => options.TryGetValue(name, out var value) ? value : fallback;

var meter = Meter.Load(args[0]);
meter.UnitId = byte.Parse(Option("unit", "1"));

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.Cancel();
};

using var tcp = new ModbusTcpServer(meter);
var tcpPort = int.Parse(Option("port", "502"));
if (tcpPort != 0)
{
    tcp.Start(IPAddress.Parse(Option("address", "127.0.0.1")), tcpPort);
    Console.WriteLine($"Modbus TCP on {Option("address", "127.0.0.1")}:{tcp.Port}");
}

Task rtu = Task.CompletedTask;
if (options.TryGetValue("serial", out var serialPath))
{
    var port = new SerialPort(serialPath, int.Parse(Option("baud", "19200")),
        Enum.Parse<Parity>(Option("parity", "None"), true), int.Parse(Option("databits", "8")), StopBits.One);
    port.Open();
    rtu = Task.Run(() =>
    {
        using (port)
        {
            new ModbusRtuSlave(meter).Serve(port.BaseStream, stop.Token);
        }
    });
    Console.WriteLine($"Modbus RTU on {serialPath}, unit {meter.UnitId}");
}

try
{
    await Task.Delay(Timeout.Infinite, stop.Token);
}
catch (OperationCanceledException)
{
}

tcp.Stop();
await rtu;
return 0;
