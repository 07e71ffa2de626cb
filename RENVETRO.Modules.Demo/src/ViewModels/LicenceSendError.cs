namespace RENVETRO.Modules.Demo.ViewModels
{
    /// <summary>
    /// Represents the various errors that can happen when sending a licence.
    /// </summary>
    public enum LicenceSendError
    {
        /// <summary>
        /// None means the licence was sent without error.
        /// </summary>
        None,
        InvalidCode,
        DeviceOffline,
        Unknown,
    }
}
