/*
 * Wraps one meter parameter for display and editing. The constructor copies the parameter's name,
 * chapter, range, options and access mode, loads the model's function options for its data type,
 * and picks a ControlMetaType that also serves as the template key. Value holds either free text
 * or, when there are two or more options, an option chosen through EnumIndex, so the setter and
 * getter translate between option numbers and list positions. Items can be filtered by name and
 * sorted by chapter, name and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENVETRO.Core.Mvvm;
using RENVETRO.DataModels.Config;
using RENVETRO.Modules.Demo.ViewModels.MeterProperties;
using RENVETRO.Modules.Demo.XamlHelpers;
using ModbusProvider = RENVETRO.Services.Interfaces.Modbus.IParameterProvider;
using OptionsProvider = RENVETRO.Services.Interfaces.OptionsService.IOptionsProvider;
using ConfigProvider = RENVETRO.Services.Interfaces.ConfigService.IConfigProvider;
using IEventAggregator = Prism.Events.IEventAggregator;
using IDialogService = Prism.Services.Dialogs.IDialogService;
using Parameter = RENVETRO.DataModels.DB.Parameter;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace RENVETRO.Modules.Demo.ViewModels;

public class MeterPropertyViewModel : MeterPropertyViewModelBase, IFilterable, IComparable<MeterPropertyViewModel>
{
    private readonly IEnumerable<ModbusFunctionOption>? _modbusFunctionOptions;
    /// <summary>
    /// Starts out of range, so Value returns the stored text until an assigned value matches an
    /// option.
    /// </summary>
    private int _enumIndex = int.MaxValue;
    private readonly string _unit = string.Empty;
    private object _value;


    public MeterPropertyViewModel(Parameter parameter,
            string chapter,
            string value,
            string modelName,
            IEventAggregator eventAggregator,
            ConfigProvider configService,
            OptionsProvider optionsProvider,
            ModbusProvider modBusProvider,
            IDialogService dialogService,
            ILogger loggerService)
        : base(eventAggregator, configService, optionsProvider,
            modBusProvider, dialogService, loggerService)
    {
        FontSize = 14;

        Name = parameter.ParameterName;
        Chapter = chapter;

        // The options are fetched before Value is assigned because the Value setter reads them to
        // set EnumIndex.
        _modbusFunctionOptions = ConfigProvider.GetFunctionOptionsList(parameter.DataMetaType, modelName)?.ToArray();
        EnumValues = _modbusFunctionOptions?.Select(mf => mf.Value);

        Value = value;

        var isNumericUnit = double.TryParse(parameter.Unit, out _);

        // A unit is shown only when it is non-blank and not a number: "V" becomes ", V", while
        // "10" leaves Unit empty.
        if (!string.IsNullOrWhiteSpace(parameter.Unit) && !isNumericUnit)
        {
            Unit = $", {parameter.Unit}";
        }

        Range = parameter.Range;


        Options = parameter.Options;
        RW = parameter.RW;

        // The named data types always win; an option list makes the control an Enum only for other
        // types, and without one read-only parameters become labels and the rest strings.
        Type = parameter.DataMetaType switch
        {
            "numeric" => ControlMetaType.Integer,
            "IpV4" => ControlMetaType.IpAddress,
            "BULL" => ControlMetaType.Boolean,
            "version" => ControlMetaType.Version,
            "min" => ControlMetaType.TimeStamp,
            _ when EnumValues != null => ControlMetaType.Enum,
            _ => parameter.RW == ReadWrite.ReadOnly ? ControlMetaType.Label : ControlMetaType.String
        };

        Initialize();
    }

    public (double Min, double Max) Range { get; set; }

    public override string Chapter { get; }

    public int EnumIndex
    {
        get => _enumIndex;
        set => SetProperty(ref _enumIndex, value);
    }

    public IEnumerable<object>? EnumValues { get; }

    public double FontSize { get; }
    public override string Name { get; }

    public string? Options { get; set; }

    public new ControlMetaType Type { get; }

    protected override string TemplateKey => Type.ToString();

    public string Unit
    {
        get => _unit;
        private init => SetProperty(ref _unit, value);
    }

    public object Value
    {
        get
        {
            // With two or more options and EnumIndex in range, this returns the chosen option's
            // FunctionItemIndex as text; with one option or no match, it returns the stored value.
            return EnumValues?.Count() > 1 && EnumIndex >= 0 && EnumIndex < _modbusFunctionOptions?.Count()
                ? _modbusFunctionOptions.ElementAt(EnumIndex).FunctionItemIndex.ToString()
                : _value;
        }
        set
        {
            var text = value?.ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                // Blank input stores an empty string and skips the option lookup.
                _ = SetProperty(ref _value, string.Empty);
                return;
            }

            // Maps the text to the position of the option whose FunctionItemIndex equals it: for
            // options numbered 3 and 5, "5" gives EnumIndex 1, while "7" or non-numeric text gives
            // -1.
            if (_modbusFunctionOptions is not null && EnumValues?.Count() > 1)
            {
                try
                {
                    EnumIndex = Array.FindIndex(_modbusFunctionOptions.ToArray(),
                        option => int.TryParse(text, out var index) && option.FunctionItemIndex == index);
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            _ = SetProperty(ref _value, value);
        }
    }

    protected override void DefineCommands()
    {
    }

    protected override void DefineEvents()
    {
    }

    public override string ToString()
    {
        return $"{Name} | {Value} | {Type}";
    }

    public bool MatchesFilter(string filterText)
    {
        // Matches a case-insensitive substring of Name, so an empty filter matches every item.
        return Name.Contains(filterText, StringComparison.OrdinalIgnoreCase);
    }

    public int CompareTo(MeterPropertyViewModel other)
    {
        // Orders by chapter, then name, then value text, all ignoring case; a null other sorts
        // before this item.
        if (ReferenceEquals(this, other)) return 0;
        if (other is null) return 1;
        if (this is null) return -1;

        // Compare Chapter and Name
        var chapterComparison = string.Compare(Chapter, other.Chapter, StringComparison.OrdinalIgnoreCase);
        if (chapterComparison != 0) return chapterComparison;

        var nameComparison = string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        if (nameComparison != 0) return nameComparison;

        // Compare Value as string
        var valueAsString = Value?.ToString();
        var otherValueAsString = other.Value?.ToString();
        return string.Compare(valueAsString, otherValueAsString, StringComparison.OrdinalIgnoreCase);
    }
}
