/*
 * Keeps validation errors per property and publishes them for binding. Each SetProperty that
 * really changes a value runs the subclass's GetPropertyErrors for that property, stores a
 * non-empty list or drops the entry, and raises ErrorsChanged together with a HasErrors change.
 */
using System.Collections;
using System.ComponentModel;
using Prism.Mvvm;

namespace RENVETRO.Core.Mvvm;

/// <summary>
/// A view-model whose properties are checked by <see cref="GetPropertyErrors"/>: each change is checked again and
/// the errors are reported through <see cref="INotifyDataErrorInfo"/>.
/// </summary>
public abstract class ValidatableViewModelBase : BindableBase, INotifyDataErrorInfo
{
    /// <summary>
    /// Only properties that have at least one error get an entry, which is why HasErrors is just a
    /// count check.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<string>> _errors = [];

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public bool HasErrors => _errors.Count > 0;

    public IEnumerable GetErrors(string? propertyName)
        => propertyName is not null && _errors.TryGetValue(propertyName, out var errors) ? errors : Array.Empty<string>();

    protected abstract IReadOnlyList<string> GetPropertyErrors(string? propertyName);

    /// <summary>
    /// When the value is unchanged the base returns false and no validation runs.
    /// </summary>
    protected override bool SetProperty<T>(ref T storage, T value, string? propertyName = null)
    {
        if (!base.SetProperty(ref storage, value, propertyName))
            return false;
        if (propertyName is not null)
            ValidateProperty(propertyName);
        return true;
    }

    protected void ValidateProperty(string propertyName)
    {
        var errors = GetPropertyErrors(propertyName);
        var had = _errors.ContainsKey(propertyName);
        if (errors.Count > 0)
            _errors[propertyName] = errors;
        else
            _errors.Remove(propertyName);
        // Raises only when something could have changed; a property with no errors before and none
        // now raises nothing.
        if (had || errors.Count > 0)
            RaiseErrorsChanged(propertyName);
    }

    protected void ClearAllErrors()
    {
        // The keys are copied before clearing, so every property that had errors is told that they
        // are gone.
        var names = _errors.Keys.ToList();
        _errors.Clear();
        foreach (var name in names)
            RaiseErrorsChanged(name);
    }

    private void RaiseErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        // HasErrors is announced on every change, since any single property change can flip it.
        RaisePropertyChanged(nameof(HasErrors));
    }
}
