/*
 * Builds one Modbus RTU connection per device address on top of the manager's shared pipe client
 * and stream resource. The factory converts the timeout from seconds, asks the manager for an
 * initialized client and a stream resource, and builds an RTU master over that stream. Only after
 * that does it count the connection, so a null return never leaves the count raised. Disposing a
 * connection releases only its Modbus helper and lowers the count, while the pipe client and
 * stream stay with the manager. Equality compares device address and product ID, so connections to
 * different addresses on the same USB device are distinct.
 */
using ModbusWrapper;
using ModbusWrapper.Abstractions;
using ModbusWrapper.Implementation;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;

namespace RENVETRO.UsbTransport
{
    /// <summary>
    /// Per-device USB-Modbus RTU connection.
    /// Each instance wraps a shared pipe client with its own Modbus helper
    /// and device address, enabling multi-device support through the process singleton.
    /// </summary>
    public sealed class UsbModbusConnection : ModbusConnectionBase
    {
        private readonly UsbPipeClient _client;
        private readonly int _productId;

        private UsbModbusConnection(UsbPipeClient client, NModbusHelper helper,
            byte deviceAddress, int productId)
        {
            _client = client;
            _modbusHelper = helper;
            _deviceAddress = deviceAddress;
            _productId = productId;
        }

        /// <summary>
        /// Creates a new USB-Modbus RTU connection for the specified device address.
        /// Returns <c>null</c> if the device is not present.
        /// </summary>
        public static IModbusConnection? CreateUsbModbusConnection(
            byte deviceAddress,
            ushort timeout,
            int productId = AldeliaUsbConstants.DefaultProductId,
            NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Warning)
        {
            // The timeout argument is in seconds; for example, 3 becomes 3000 ms, and that value
            // is used for the host transfer timeout, the stream resource and the RTU master alike.
            int timeoutMs = timeout * 1000;

            var manager = UsbHostProcessManager.Instance;
            var client = manager.GetOrCreateClient(productId, timeoutMs);
            if (client == null)
                return null;

            var streamResource = manager.GetOrCreateStreamResource(timeoutMs);
            if (streamResource == null)
                return null;

            var helper = NModbusHelper.CreateRtuMasterFromStreamResource(
                streamResource, timeoutMs, loggingLevel);

            manager.IncrementConnectionCount();

            return new UsbModbusConnection(client, helper, deviceAddress, productId);
        }

        /// <summary>
        /// Reads as closed as soon as the shared pipe drops, even before this object is disposed.
        /// </summary>
        public override bool IsClosed => _isDisposed || !_client.IsConnected;

        public override string GetAddress() => "USB";

        /// <summary>
        /// Port text is the product ID as four hex digits; for example, product 0x1234 gives
        /// "0x1234".
        /// </summary>
        public override string GetPort() => $"0x{_productId:X4}";

        public override bool Equals(ConnectionDescriptor? descriptor)
        {
            return descriptor?.Transport is UsbTransportConfig usbConfig
                   && descriptor.DeviceId == _deviceAddress
                   && usbConfig.ProductId == _productId;
        }

        /// <summary>
        /// A missing UsbProductId counts as the default product, so parameters without it match a
        /// connection made for the default product.
        /// </summary>
        [Obsolete("Use Equals(ConnectionDescriptor) instead")]
        public override bool Equals(Utils.CommunicationParameters? cp) =>
            cp is not null &&
            cp.DeviceConnectionId == _deviceAddress &&
            (cp.UsbProductId ?? AldeliaUsbConstants.DefaultProductId) == _productId;

        public override void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;

            // Dispose the NModbus helper
            // Do NOT dispose the pipe client — it's shared
            try
            {
                _modbusHelper?.Dispose();
            }
            finally
            {
                _modbusHelper = null;
                // Placed in finally so the count drops even if the helper's Dispose throws;
                // otherwise the manager would keep refusing a product switch.
                UsbHostProcessManager.Instance.DecrementConnectionCount();
            }
        }
    }
}
