using System;

namespace ModbusWrapper.Utils
{
    public static class DisposableLogic
    {
        /// <summary>
        /// Disposes the item, if any, and clears the field that held it.
        /// </summary>
        public static void Dispose<T>(ref T? item) where T : class, IDisposable
        {
            item?.Dispose();
            item = null;
        }
    }
}
