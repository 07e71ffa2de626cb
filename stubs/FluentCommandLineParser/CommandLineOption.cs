// Stand-in for the option types of the FluentCommandLineParser package (namespace Fclp), which no registry here serves:
// an option's names, description, required flag and callback, and the result of a parse. Only the members MdbEnc calls.
using System.ComponentModel;
using System.Globalization;

namespace Fclp;

/// <summary>An option as the parser and the help text see it.</summary>
public interface ICommandLineOption
{
    char ShortName { get; }
    string LongName { get; }
    string? Description { get; }
    bool IsRequired { get; }

    /// <summary>A bool option: given alone, it means true.</summary>
    bool IsFlag { get; }

    /// <summary>Converts <paramref name="value"/>, stores it and calls the callback; false if it cannot be converted.</summary>
    bool Bind(string value);
}

/// <summary>One option, set up fluently.</summary>
public class CommandLineOption<TProperty> : ICommandLineOption
{
    private readonly Action<TProperty> _store;
    private Action<TProperty>? _callback;

    internal CommandLineOption(Action<TProperty> store) => _store = store;

    public char ShortName { get; private set; }
    public string LongName { get; private set; } = "";
    public string? Description { get; private set; }
    public bool IsRequired { get; private set; }
    public bool IsFlag => typeof(TProperty) == typeof(bool);

    /// <summary>Names the option: <c>-shortName</c> and <c>--longName</c>.</summary>
    public CommandLineOption<TProperty> As(char shortName, string longName)
    {
        ShortName = shortName;
        LongName = longName;
        return this;
    }

    public CommandLineOption<TProperty> WithDescription(string description)
    {
        Description = description;
        return this;
    }

    /// <summary>Makes the parse fail when the option is not given.</summary>
    public CommandLineOption<TProperty> Required()
    {
        IsRequired = true;
        return this;
    }

    /// <summary>Called with the value after it has been stored.</summary>
    public CommandLineOption<TProperty> Callback(Action<TProperty> callback)
    {
        _callback = callback;
        return this;
    }

    public bool Bind(string value)
    {
        TProperty converted;
        try
        {
            converted = (TProperty)TypeDescriptor.GetConverter(typeof(TProperty)).ConvertFromString(null, CultureInfo.InvariantCulture, value)!;
        }
        catch (Exception)
        {
            return false;
        }
        _store(converted);
        _callback?.Invoke(converted);
        return true;
    }
}

/// <summary>The help option: writes the help text of the options through its callback.</summary>
public class HelpCommandLineOption
{
    private Action<string>? _callback;

    internal string[] Names { get; set; } = [];

    public HelpCommandLineOption Callback(Action<string> callback)
    {
        _callback = callback;
        return this;
    }

    /// <summary>Builds the help text of <paramref name="options"/> and hands it to the callback (or the console).</summary>
    public void ShowHelp(IEnumerable<ICommandLineOption> options)
    {
        var lines = options.Select(o => $"  -{o.ShortName}, --{o.LongName,-12} {string.Join(" ", new[] { o.Description, o.IsRequired ? "(required)" : null }.Where(d => !string.IsNullOrEmpty(d)))}".TrimEnd())
            .Append($"  {string.Join(", ", Names.Select(n => (n.Length == 1 ? "-" : "--") + n))}");
        string text = "Options:" + Environment.NewLine + string.Join(Environment.NewLine, lines);
        (_callback ?? Console.WriteLine)(text);
    }
}

/// <summary>What a parse found.</summary>
public class CommandLineParserResult(bool hasErrors)
{
    public bool HasErrors => hasErrors;
}
