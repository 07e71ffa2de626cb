/*
 * Event args holding Prism NavigationParameters; the default constructor creates an empty set,
 * while the other stores whatever it is given.
 */
using Prism.Regions;

namespace RENVETRO.Modules.Demo.Events.Navigation;

public class SimpleContextEventArgs
{
    public SimpleContextEventArgs()
    {
        NavigationParameters = new NavigationParameters();
    }

    public SimpleContextEventArgs(NavigationParameters navigationParameters)
    {
        NavigationParameters = navigationParameters;
    }

    public NavigationParameters NavigationParameters { get; init; }

    /// <summary>
    /// One instance shared by every caller, including its parameters object.
    /// </summary>
    public static readonly SimpleContextEventArgs Empty = new();
}
