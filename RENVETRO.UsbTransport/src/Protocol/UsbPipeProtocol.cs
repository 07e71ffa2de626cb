/*
 * Encodes and decodes the length-prefixed frames exchanged with the USB host, along with the
 * command payloads carried inside them. A sender builds a payload with one of the Build*Payload
 * helpers, wraps it with BuildFrame and writes the resulting bytes. A receiver calls ReadFrame,
 * which takes exactly one frame off the stream and splits it into tag, seq and payload. All
 * multi-byte fields are little-endian, read and written through BinaryPrimitives, and the class
 * keeps no state between calls.
 */
using System.Buffers.Binary;

namespace RENVETRO.UsbTransport.Protocol;

/// <summary>
/// Length-prefixed binary framing over named pipes.
///
/// Frame format:
/// [4B total_length LE] [1B tag] [1B seq] [payload...]
///
/// total_length = 1 (tag) + 1 (seq) + payload.Length
/// </summary>
internal static class UsbPipeProtocol
{
    private const int HeaderSize = sizeof(uint);    // 4 bytes - length prefix
    private const int TagSize = sizeof(byte);       // 1 byte
    private const int SeqSize = sizeof(byte);       // 1 byte

    /// <summary>
    /// Build a complete frame: [length(4)][tag(1)][seq(1)][payload]
    /// </summary>
    public static byte[] BuildFrame(byte tag, byte seq, ReadOnlySpan<byte> payload)
    {
        // The prefix counts tag, seq and payload but not itself: tag 0x02, seq 5 and a 3-byte
        // payload give innerLength 5, a 9-byte frame and prefix bytes 05 00 00 00.
        int innerLength = TagSize + SeqSize + payload.Length;
        var frame = new byte[HeaderSize + innerLength];

        // Write length prefix
        WriteUInt32LE(frame, 0, (uint)innerLength);
        // Write tag and seq
        frame[HeaderSize + 0] = tag;
        frame[HeaderSize + 1] = seq;
        // Write payload
        if (payload.Length > 0)
        {
            // The payload starts at offset 6, right after the 4-byte prefix and the tag and seq
            // bytes; an empty payload is skipped because there is nothing to copy.
            payload.CopyTo(frame.AsSpan(HeaderSize + TagSize + SeqSize));
        }

        return frame;
    }

    /// <summary>
    /// Read a complete frame from the pipe. Blocks until a full frame is available.
    /// </summary>
    public static (byte tag, byte seq, byte[] payload) ReadFrame(Stream pipe)
    {
        // Read the 4-byte length prefix
        var headerBuf = new byte[HeaderSize];
        ReadExact(pipe, headerBuf, 0, HeaderSize);
        uint innerLength = ReadUInt32LE(headerBuf, 0);

        // A length below 2 cannot hold tag and seq, so it is rejected before anything is
        // allocated.
        if (innerLength < TagSize + SeqSize)
        {
            throw new InvalidDataException($"Invalid frame: payload length {innerLength} is too small.");
        }

        // Maximum frame size: tag(1) + seq(1) + 8192 bytes of payload
        const uint maxFrameSize = TagSize + SeqSize + 8192;
        // The 8194-byte cap bounds the allocation below, so a corrupted prefix cannot make the
        // reader allocate a huge buffer or wait for data that will never come.
        if (innerLength > maxFrameSize)
        {
            throw new InvalidDataException($"Invalid frame: payload length {innerLength} exceeds maximum.");
        }

        // Read [tag][seq][payload]
        var innerBuf = new byte[innerLength];
        ReadExact(pipe, innerBuf, 0, (int)innerLength);

        byte tag = innerBuf[0];
        byte seq = innerBuf[1];
        // The payload length is the inner length minus the two header bytes; a frame holding only
        // tag and seq yields an empty array, never null.
        var payload = new byte[innerLength - TagSize - SeqSize];
        if (payload.Length > 0)
        {
            Buffer.BlockCopy(innerBuf, 2, payload, 0, payload.Length);
        }

        return (tag, seq, payload);
    }

    public static void WriteUInt16LE(Span<byte> buffer, int offset, ushort value)
    {
        BinaryPrimitives.WriteUInt16LittleEndian(buffer.Slice(offset), value);
    }

    public static void WriteUInt32LE(Span<byte> buffer, int offset, uint value)
    {
        BinaryPrimitives.WriteUInt32LittleEndian(buffer.Slice(offset), value);
    }

    public static uint ReadUInt32LE(ReadOnlySpan<byte> buffer, int offset)
    {
        return BinaryPrimitives.ReadUInt32LittleEndian(buffer.Slice(offset));
    }

    public static ushort ReadUInt16LE(ReadOnlySpan<byte> buffer, int offset)
    {
        return BinaryPrimitives.ReadUInt16LittleEndian(buffer.Slice(offset));
    }

    /// <summary>
    /// Build INIT payload: [VID(2)][PID(2)]
    /// </summary>
    public static byte[] BuildInitPayload(ushort vid, ushort pid)
    {
        // Four bytes in all: VID at offset 0 and PID at offset 2, both little-endian.
        var payload = new byte[sizeof(ushort) + sizeof(ushort)];
        WriteUInt16LE(payload, 0, vid);
        WriteUInt16LE(payload, sizeof(ushort), pid);
        return payload;
    }

    /// <summary>
    /// Build WRITE payload: [PipeNum(4)][Data(N)]
    /// </summary>
    public static byte[] BuildWritePayload(uint pipeNum, ReadOnlySpan<byte> data)
    {
        // The pipe number comes first and the raw data follows it, so a 10-byte write becomes a
        // 14-byte payload.
        var payload = new byte[sizeof(uint) + data.Length];
        WriteUInt32LE(payload, 0, pipeNum);
        data.CopyTo(payload.AsSpan(sizeof(uint)));
        return payload;
    }

    /// <summary>
    /// Build READ payload: [PipeNum(4)][MaxBytes(4)]
    /// </summary>
    public static byte[] BuildReadPayload(uint pipeNum, uint maxBytes)
    {
        var payload = new byte[sizeof(uint) + sizeof(uint)];
        WriteUInt32LE(payload, 0, pipeNum);
        WriteUInt32LE(payload, sizeof(uint), maxBytes);
        return payload;
    }

    /// <summary>
    /// Build RESET_PIPE payload: [PipeNum(4)]
    /// </summary>
    public static byte[] BuildResetPipePayload(uint pipeNum)
    {
        var payload = new byte[sizeof(uint)];
        WriteUInt32LE(payload, 0, pipeNum);
        return payload;
    }

    /// <summary>
    /// Build SET_TIMEOUT payload: [TimeoutMS(4)]
    /// </summary>
    public static byte[] BuildSetTimeoutPayload(uint timeoutMs)
    {
        var payload = new byte[sizeof(uint)];
        WriteUInt32LE(payload, 0, timeoutMs);
        return payload;
    }

    /// <summary>
    /// Parse LIST_DEVICES RSP_OK payload.
    /// [DeviceCount(4)][Device0: PID(2)+Pad(2)+Serial(4)]...
    /// </summary>
    public static UsbDeviceInfo[] ParseListDevicesResponse(ReadOnlySpan<byte> payload)
    {
        // A payload too short to hold the count is treated as no devices rather than as an error.
        if (payload.Length < sizeof(uint))
        {
            return Array.Empty<UsbDeviceInfo>();
        }

        uint count = ReadUInt32LE(payload, 0);
        if (count == 0)
        {
            return Array.Empty<UsbDeviceInfo>();
        }

        // Each record is 8 bytes (PID 2, pad 2, serial 4) after the 4-byte count, so 2 devices
        // need 4 + 16 = 20 bytes; a shorter payload throws, while extra trailing bytes are
        // ignored.
        int expectedSize = sizeof(uint) + (int)(count * (sizeof(ushort) + sizeof(ushort) + sizeof(uint)));
        if (payload.Length < expectedSize)
        {
            throw new InvalidDataException($"ListDevices payload too small: expected {expectedSize} bytes for {count} device(s), got {payload.Length}.");
        }

        var devices = new UsbDeviceInfo[count];
        for (int i = 0; i < count; i++)
        {
            // Record i begins at 4 + 8*i; for i = 1 that is offset 12, with its serial at offset
            // 16.
            int offset = sizeof(uint) + i * (sizeof(ushort) + sizeof(ushort) + sizeof(uint));
            ushort pid = ReadUInt16LE(payload, offset);
            ushort pad = ReadUInt16LE(payload, offset + sizeof(ushort));
            uint serial = ReadUInt32LE(payload, offset + 2 * sizeof(ushort));
            devices[i] = new UsbDeviceInfo(pid, pad, serial);
        }

        return devices;
    }

    /// <summary>
    /// Stream.Read may return fewer bytes than requested, so this loops until count bytes have
    /// arrived; a return of 0 means the other end closed the pipe, and that becomes an IOException
    /// instead of a partial frame.
    /// </summary>
    private static void ReadExact(Stream stream, byte[] buffer, int offset, int count)
    {
        int totalRead = 0;
        while (totalRead < count)
        {
            int read = stream.Read(buffer, offset + totalRead, count - totalRead);
            if (read == 0)
                throw new IOException("Pipe closed unexpectedly while reading frame.");
            totalRead += read;
        }
    }
}
