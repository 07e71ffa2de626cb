using System.Collections.ObjectModel;
using System.Linq;
using RENVETRO.Modules.Demo.ViewModels.MeterProperties;
using Prism.Ioc;
using Prism.Regions;

namespace RENVETRO.Modules.Demo.ViewModels
{
    /// <summary>
    /// View model for the Transformer Corrections view.
    /// Displays paired Ratio Correction Factor and Phase Angle Error parameters
    /// per channel.
    /// </summary>
    public class TransformerCorrectionsViewModel : ViewportBaseViewModel
    {
        private const string RatioCorrectionSuffix = "Ratio Correction Factor";
        private const string PhaseAngleErrorSuffix = "Phase Angle Error";

        public TransformerCorrectionsViewModel() { }

        protected override string WriteFeatureName => "Transformer corrections";

        /// <summary>
        /// Paired-channel rows built by pairing Ratio Correction Factor and Phase Angle Error
        /// parameters that share the same channel name prefix within the same chapter group.
        /// </summary>
        public ObservableCollection<ChannelRow> ChannelRows { get; } =
            new ObservableCollection<ChannelRow>();

        public override async System.Threading.Tasks.Task OnNavigatedToAsync(NavigationContext navigationContext)
        {
            await base.OnNavigatedToAsync(navigationContext);
            if (DeviceWrapper != null)
            {
                await UpdateViewFromDeviceAsync();
                // Loading values from the device is not a user edit, so the change flag is reset
                // after the rebuild.
                HasChanges = false;
            }
        }

        protected override async System.Threading.Tasks.Task UpdateViewFromDeviceAsync()
        {
            await base.UpdateViewFromDeviceAsync();
            // The rebuild touches a collection bound to the view, so it must run on the UI thread
            // after the base update's awaits.
            await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
            RebuildChannelRows();
        }

        public override void Destroy()
        {
            ChannelRows.Clear();
            base.Destroy();
        }

        private void RebuildChannelRows()
        {
            // Clearing first means a repeat navigation or device update replaces the rows instead
            // of appending duplicates.
            ChannelRows.Clear();

            var grouped = PropertiesCollection
                .GroupBy(p => p.Chapter)
                .ToList();

            foreach (var chapterGroup in grouped)
            {
                var ratioParams = new System.Collections.Generic.List<MeterPropertyViewModelBase>();
                var phaseParams = new System.Collections.Generic.List<MeterPropertyViewModelBase>();

                foreach (var param in chapterGroup)
                {
                    // The ratio test runs first, so a name that contains both suffixes is treated
                    // only as a ratio parameter. Parameters matching neither suffix are ignored.
                    if (param.Name.Contains(RatioCorrectionSuffix, System.StringComparison.OrdinalIgnoreCase))
                    {
                        ratioParams.Add(param);
                    }
                    else if (param.Name.Contains(PhaseAngleErrorSuffix, System.StringComparison.OrdinalIgnoreCase))
                    {
                        phaseParams.Add(param);
                    }
                }

                // Rows come only from ratio parameters. A phase parameter with no ratio partner in
                // the same chapter never appears, and two ratios that reduce to one channel name
                // would both pick the first matching phase.
                foreach (var ratio in ratioParams)
                {
                    // Derive the channel prefix by stripping the known suffix.
                    string channelName = ExtractChannelName(ratio.Name, RatioCorrectionSuffix);

                    // Find its matching phase-shift counterpart.
                    var phase = phaseParams.FirstOrDefault(p =>
                        ExtractChannelName(p.Name, PhaseAngleErrorSuffix).Equals(
                            channelName, System.StringComparison.OrdinalIgnoreCase));

                    ChannelRows.Add(new ChannelRow
                    {
                        ChannelName = channelName,
                        ChapterName = chapterGroup.Key,
                        RatioCorrection = ratio,
                        PhaseAngleError = phase,
                    });
                }
            }
        }

        /// <summary>
        /// Strips a known suffix from a parameter name and trims any trailing whitespace,
        /// giving the clean channel name to use as a pairing key.
        /// e.g. "Volts 1 Ratio Correction Factor" → "Volts 1"
        /// </summary>
        private static string ExtractChannelName(string parameterName, string suffix)
        {
            // A suffix found at index 0 leaves nothing before it, so the full name is returned
            // unchanged. For example, "Phase Angle Error" stays as it is rather than becoming an
            // empty key.
            int idx = parameterName.IndexOf(suffix, System.StringComparison.OrdinalIgnoreCase);
            // "Volts 1 Phase Angle Error" gives idx 8, and the slice "Volts 1 " trims to "Volts
            // 1".
            return idx > 0 ? parameterName[..idx].Trim() : parameterName;
        }

        // ===== Inner types ====================================================

        /// <summary>
        /// Represents one source channel on the Transformer Corrections view.
        /// Holds both the ratio correction factor and the phase shift parameter
        /// for a single meter channel.
        /// </summary>
        public class ChannelRow
        {
            /// <summary>Clean channel name extracted from the ratio parameter name.</summary>
            public required string ChannelName { get; init; }

            /// <summary>Chapter group name.</summary>
            public required string ChapterName { get; init; }

            /// <summary>Ratio correction factor parameter for this channel.</summary>
            public required MeterPropertyViewModelBase RatioCorrection { get; init; }

            /// <summary>Phase angle error parameter — may be null if no matching one exists.</summary>
            public MeterPropertyViewModelBase? PhaseAngleError { get; init; }
        }
    }
}
