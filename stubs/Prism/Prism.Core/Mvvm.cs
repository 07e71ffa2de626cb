// Stands in for Prism.Mvvm of the Prism.Core package, which cannot be had here: only the members the code calls.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Ioc;

namespace Prism.Mvvm;

public abstract class BindableBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores the value and raises PropertyChanged only when it differs; returns whether it changed.
    /// </summary>
    protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(storage, value))
            return false;
        storage = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
}

/// <summary>
/// Finds a view's view-model: one registered for the view type, else by convention (Views.X -> ViewModels.XViewModel,
/// Views.XView -> ViewModels.XViewModel, in the view's assembly); it is built through the container.
/// </summary>
public static class ViewModelLocationProvider
{
    private static readonly ConcurrentDictionary<Type, Type> _registered = new();

    public static void Register<TView, TViewModel>() => _registered[typeof(TView)] = typeof(TViewModel);

    public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
    {
        var viewType = view.GetType();
        var viewModelType = _registered.GetValueOrDefault(viewType) ?? ByConvention(viewType);
        if (viewModelType is not null)
            setDataContextCallback(view, ContainerLocator.Container.Resolve(viewModelType));
    }

    private static Type? ByConvention(Type viewType)
    {
        var name = viewType.FullName!.Replace(".Views.", ".ViewModels.");
        name += name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
        return viewType.Assembly.GetType(name);
    }
}
