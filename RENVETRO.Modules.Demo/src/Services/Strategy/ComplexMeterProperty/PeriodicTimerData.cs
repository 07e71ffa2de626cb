/*
 * Bindable timer setting: a numeric value and selected unit whose setters raise change
 * notifications via SetProperty, plus the caller-supplied unit list.
 */
using System.Collections.ObjectModel;
using MvvmHelpers;
using Utils.Enums;

namespace RENVETRO.Modules.Demo.Services.Strategy.ComplexMeterProperty;

public sealed class PeriodicTimerData(ObservableCollection<TimerUnits> timerUnits) : ObservableObject
{
    private double _value;
    private TimerUnits _selectedTimerUnit;

    public double Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }

    public TimerUnits SelectedTimerUnit
    {
        get => _selectedTimerUnit;
        set => SetProperty(ref _selectedTimerUnit, value);
    }

    /// <summary>
    /// Stores the constructor's collection itself, so the caller's later edits appear here.
    /// </summary>
    public ObservableCollection<TimerUnits> TimerUnits { get; } = timerUnits;
}
