namespace RENVETRO.Modules.Demo.ViewModels
{
    /// <summary>
    /// A pairing of a human-readable option label and the corresponding
    /// polling interval in milliseconds.
    /// </summary>
    public sealed class PollingRateOption
    {
        /// <summary>
        /// The values are stored as given. There is no check that the label is non-empty or that
        /// the interval is positive.
        /// </summary>
        public PollingRateOption(string label, int milliseconds)
        {
            Label = label;
            Milliseconds = milliseconds;
        }

        /// <summary>
        /// Display text for this option.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// The polling interval in milliseconds that corresponds to this option.
        /// </summary>
        public int Milliseconds { get; }

        /// <summary>
        /// Returns <see cref="Label"/> so that the option displays as its label
        /// rather than the type name.
        /// </summary>
        public override string ToString() => Label;
    }
}
