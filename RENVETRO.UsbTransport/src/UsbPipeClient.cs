/*
 * Talks to the host process over a local named pipe with request and response frames, one request
 * in flight at a time. SendCommand stamps each frame with a rolling sequence number, writes and
 * flushes it, and reads exactly one reply frame. It then checks the reply's sequence number and
 * turns error replies into exceptions. A successful reply carries a four-byte little-endian status
 * followed by data, which typed helpers such as Init, Read, Write and ListDevices decode. Connect
 * must succeed before any command, and after Dispose every command throws ObjectDisposedException.
 */
using System.IO.Pipes;
using RENVETRO.UsbTransport.Protocol;

namespace RENVETRO.UsbTransport
{
    /// <summary>
    /// Client side of the USB host pipe. Connects to the AldeliaUsbHost.exe named pipe
    /// and exchanges framed commands/responses with it.
    /// 
    /// Sequence numbers are automatically managed — the caller never needs to provide one.
    /// Thread safety: commands are serialized by a semaphore.
    /// </summary>
    internal sealed class UsbPipeClient : IDisposable
    {
        /// <summary>
        /// Set by Connect and null until then, which IsConnected and SendCommand treat as not
        /// connected.
        /// </summary>
        private NamedPipeClientStream _pipe;
        /// <summary>
        /// Next sequence number, advanced only inside the send lock so that concurrent requests
        /// never share a value.
        /// </summary>
        private byte _sequenceNumber;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private bool _isDisposed;

        /// <summary>
        /// Connects to the USB host process pipe server.
        /// </summary>
        /// <param name="pipeName">Pipe name only (e.g. "AldeliaUsb_abc123"); the full path is constructed automatically.</param>
        /// <param name="timeoutMs">Connection timeout in milliseconds.</param>
        public void Connect(string pipeName, int timeoutMs = 5000)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            // "." names the local machine; the pipe is opened both ways because every command
            // waits for its reply on the same stream.
            _pipe = new NamedPipeClientStream(
                ".",
                pipeName,
                PipeDirection.InOut,
                PipeOptions.None);

            _pipe.Connect(timeoutMs);
        }

        /// <summary>
        /// Whether the pipe is currently connected.
        /// </summary>
        public bool IsConnected => _pipe?.IsConnected ?? false;

        /// <summary>
        /// Sends a command to the host process and waits for the response.
        /// Thread-safe — only one command at a time.
        /// </summary>
        /// <param name="tag">Command tag.</param>
        /// <param name="payload">Command payload (e.g. from <see cref="UsbPipeProtocol.BuildInitPayload"/>).</param>
        /// <returns>Tuple of (status code, response payload data).</returns>
        public (uint status, byte[] data) SendCommand(byte tag, ReadOnlySpan<byte> payload)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            if (_pipe is null || !_pipe.IsConnected)
                throw new IOException("Pipe is not connected.");

            // Held across the write and the read, so one thread's reply cannot be consumed by
            // another thread's request.
            _sendLock.Wait();
            try
            {
                byte seq = _sequenceNumber;
                // Wraps from 255 back to 0 instead of throwing, so sequence numbers repeat every
                // 256 commands.
                unchecked { _sequenceNumber++; }

                byte[] frame = UsbPipeProtocol.BuildFrame(tag, seq, payload);
                _pipe.Write(frame, 0, frame.Length);
                _pipe.Flush();

                // Read response frame
                var (respTag, respSeq, respPayload) = UsbPipeProtocol.ReadFrame(_pipe);

                // A mismatch throws rather than resynchronizing, so a stray or late reply surfaces
                // as an error to this caller.
                if (respSeq != seq)
                    throw new InvalidDataException(
                        $"Sequence number mismatch: expected 0x{seq:X2}, got 0x{respSeq:X2}.");

                // 0x82 = error response
                if (respTag == UsbCommandTags.RSP_ERROR)
                {
                    // An error reply without a four-byte code reports uint.MaxValue, which never
                    // matches the timeout code below.
                    uint wdStatus = respPayload.Length >= 4
                        ? UsbPipeProtocol.ReadUInt32LE(respPayload, 0)
                        : uint.MaxValue;
                    // 0x20000015 is the WD status code for a transfer timeout.
                    if (wdStatus == 0x20000015)
                        throw new TimeoutException(
                            $"USB transfer timed out (WD status: 0x{wdStatus:X8})");
                    throw new IOException(
                        $"USB host returned error: 0x{wdStatus:X8}");
                }

                // 0x81 = OK response
                if (respTag != UsbCommandTags.RSP_OK)
                    throw new InvalidDataException(
                        $"Unexpected response tag: 0x{respTag:X2}");

                // Response on success: [status:4][payload...]
                if (respPayload.Length < 4)
                    throw new InvalidDataException(
                        $"Response payload too small ({respPayload.Length} bytes), expected at least 4 bytes for status.");

                uint status = UsbPipeProtocol.ReadUInt32LE(respPayload, 0);
                // Strips the status word; for example, a 10-byte payload gives a status from bytes
                // 0 to 3 and 6 data bytes.
                byte[] data = new byte[respPayload.Length - 4];
                if (data.Length > 0)
                    Buffer.BlockCopy(respPayload, 4, data, 0, data.Length);

                return (status, data);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        // ---------------------------------------------------------------
        // High-level convenience methods
        // All sequence numbers are managed internally by SendCommand.
        // ---------------------------------------------------------------

        public uint Init(ushort vid, ushort pid)
        {
            byte[] payload = UsbPipeProtocol.BuildInitPayload(vid, pid);
            var (status, _) = SendCommand(UsbCommandTags.CMD_INIT, payload);
            return status;
        }

        public (uint status, uint bytesWritten) Write(
            uint pipeNum, ReadOnlySpan<byte> data)
        {
            byte[] payload = UsbPipeProtocol.BuildWritePayload(pipeNum, data);
            var (status, respData) = SendCommand(UsbCommandTags.CMD_WRITE, payload);
            // The written count is the first four data bytes; a shorter reply reports 0 written
            // and still returns the host's status.
            uint written = respData.Length >= 4
                ? UsbPipeProtocol.ReadUInt32LE(respData, 0)
                : 0;
            return (status, written);
        }

        public (uint status, byte[] data) Read(uint pipeNum, uint maxBytes)
        {
            byte[] payload = UsbPipeProtocol.BuildReadPayload(pipeNum, maxBytes);
            var (status, respData) = SendCommand(UsbCommandTags.CMD_READ, payload);
            
            if (respData.Length < 4)
                return (status, Array.Empty<byte>());
                
            // Data holds a four-byte count followed by the bytes; for example, a count of 8 with
            // 12 data bytes copies bytes 4 to 11.
            uint bytesRead = UsbPipeProtocol.ReadUInt32LE(respData, 0);
            byte[] readData = new byte[bytesRead];
            
            if (bytesRead > 0 && respData.Length >= 4 + bytesRead)
                Buffer.BlockCopy(respData, 4, readData, 0, (int)bytesRead);
                
            return (status, readData);
        }

        public uint ResetPipe(uint pipeNum)
        {
            byte[] payload = UsbPipeProtocol.BuildResetPipePayload(pipeNum);
            var (status, _) = SendCommand(UsbCommandTags.CMD_RESET_PIPE, payload);
            return status;
        }
        
        public uint SetTimeout(uint timeoutMs)
        {
            byte[] payload = UsbPipeProtocol.BuildSetTimeoutPayload(timeoutMs);
            var (status, _) = SendCommand(UsbCommandTags.CMD_SET_TIMEOUT, payload);
            return status;
        }

        public bool IsDeviceConnected()
        {
            var (status, data) = SendCommand(UsbCommandTags.CMD_IS_CONNECTED, ReadOnlySpan<byte>.Empty);
            // A nonzero status or an empty reply reads as not connected, while pipe failures and
            // error replies still throw from SendCommand.
            if (status != 0)
                return false;
            return data.Length >= 1 && data[0] != 0;
        }

        public uint Uninit()
        {
            var (status, _) = SendCommand(UsbCommandTags.CMD_UNINIT, ReadOnlySpan<byte>.Empty);
            return status;
        }

        /// <summary>
        /// Enumerates all connected USB devices matching the host process scope.
        /// Requires the host process to be initialized (via <see cref="Init"/>) first.
        /// </summary>
        public UsbDeviceInfo[] ListDevices()
        {
            var (status, data) = SendCommand(UsbCommandTags.CMD_LIST_DEVICES, ReadOnlySpan<byte>.Empty);
            // A nonzero status yields an empty array, the same result as finding no devices.
            if (status != 0)
                return Array.Empty<UsbDeviceInfo>();
            return UsbPipeProtocol.ParseListDevicesResponse(data);
        }

        public void Heartbeat()
        {
            // The reply is discarded, so only an exception from SendCommand signals a failed
            // heartbeat.
            SendCommand(UsbCommandTags.CMD_HEARTBEAT, ReadOnlySpan<byte>.Empty);
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // The flag is set first so a second Dispose returns at once; the send lock is disposed
            // last, after the pipe.
            _isDisposed = true;
            try
            {
                _pipe?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                // Pipe was already disposed (e.g. host process crashed and pipe broke)
            }
            _sendLock.Dispose();
        }
    }
}
