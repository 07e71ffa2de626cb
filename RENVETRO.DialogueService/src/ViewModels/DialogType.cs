namespace RENVETRO.DialogueService.ViewModels
{
    /// <summary>
    /// Message-dialog type selector.
    /// </summary>
    public enum DialogType
    {
        Information,
        Success,
        Warning,
        Error,
        Ask,
        /// <summary>
        /// Ask and ComplexConfirmation expect a user answer; the others only inform.
        /// </summary>
        ComplexConfirmation
    }
}
