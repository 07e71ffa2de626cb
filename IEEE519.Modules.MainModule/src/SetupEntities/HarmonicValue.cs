/*
 * Holds one harmonic entry whose number and text form stay in sync for data binding. Setting the
 * text parses it with the current culture and, if that succeeds, updates the number. Setting the
 * number rewrites the text with at most three decimals. Each text edit publishes an update event
 * through a static aggregator shared by all instances. Validation of the text is handed to a
 * parameter validator keyed by the attached parameter.
 */
using IEEE519.Modules.MainModule.Events;
using IEEE519.Modules.MainModule.Helpers;
using RENVETRO.DataModels.DB;
using Prism.Events;
using Prism.Mvvm;
using System.ComponentModel;
using System.Globalization;
using System.Text.Json.Serialization;

namespace IEEE519.Modules.MainModule.SetupEntities
{
    public class HarmonicValue : BindableBase, IDataErrorInfo
    {
        /// <summary>
        /// Shared by every instance; while it is null, text edits publish no event.
        /// </summary>
        public static IEventAggregator? EventAggregator;
        public HarmonicValue() { }
        public HarmonicValue(string name, double value, Parameter? parameter = default)
        {
            Name = name;
            Value = value;
            Parameter = parameter;
        }

        [JsonIgnore]
        public string? ValueString
        {
            get => _valueString;
            set
            {
                SetProperty(ref _valueString, value);
                if (double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.CurrentCulture, out var currentValue))
                {
                    // Writes the backing field so the Value setter does not reformat the text
                    // being typed; text that fails to parse keeps the old number.
                    _value = currentValue;
                    RaisePropertyChanged(nameof(Value));
                }
                // Published even when parsing fails.
                EventAggregator?.GetEvent<HarmonicaUpdatedEvent>().Publish(new HarmonicaUpdatedEvent());
            }
        }

        [JsonIgnore]
        public string Error => this["ValueString"];

        private double? _value;
        private string? _valueString;

        public double? Value
        {
            get => _value;
            set
            {
                SetProperty(ref _value, value);
                // For example, 2.34567 becomes "2.346" and 4.0 becomes "4".
                _valueString = _value!.Value.ToString("0.###", CultureInfo.CurrentCulture);
                RaisePropertyChanged(nameof(ValueString));
            }
        }

        public Parameter? Parameter { get; set; }
        public string Name { get; set; }

        [JsonIgnore]
        public string this[string columnName]
        {
            get
            {
                // Only ValueString is validated; any other column name returns an empty string.
                return columnName == nameof(ValueString) ?
                    ParameterValidator.Validate(Parameter?.ParameterName, new ValidationTarget<Parameter>(Parameter), ValueString)!
                    : string.Empty;
            }
        }

        public override string ToString()
        {
            return $"{Name} | {Value} | <{Parameter}>";
        }
    }
}
