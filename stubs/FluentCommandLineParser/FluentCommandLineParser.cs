// Stand-in for FluentCommandLineParser<T> of the FluentCommandLineParser package (namespace Fclp), which no registry here serves.
// Written from MdbEnc's CliTools: options bound to the properties of T by short (-p) and long (--password) name, required
// options, callbacks and a help option. Only the members MdbEnc calls.
using System.Linq.Expressions;
using System.Reflection;

namespace Fclp;

/// <summary>
/// Parses a command line into a new <typeparamref name="TBuildType"/>: each option set up with <see cref="Setup{TProperty}"/>
/// writes its value to the property it names.
/// </summary>
public class FluentCommandLineParser<TBuildType> where TBuildType : new()
{
    private readonly List<ICommandLineOption> _options = [];

    /// <summary>The object the parsed values are written to.</summary>
    public TBuildType Object { get; } = new();

    /// <summary>The options set up so far, in that order.</summary>
    public IEnumerable<ICommandLineOption> Options => _options;

    /// <summary>The help option; it does nothing until <see cref="SetupHelp"/> names it.</summary>
    public HelpCommandLineOption HelpOption { get; } = new();

    /// <summary>Starts the set-up of the option that fills the property <paramref name="property"/> picks.</summary>
    public CommandLineOption<TProperty> Setup<TProperty>(Expression<Func<TBuildType, TProperty>> property)
    {
        var info = (PropertyInfo)((MemberExpression)property.Body).Member;
        var option = new CommandLineOption<TProperty>(value => info.SetValue(Object, value));
        _options.Add(option);
        return option;
    }

    /// <summary>Names the arguments (without '-' or '--') that ask for the help text.</summary>
    public HelpCommandLineOption SetupHelp(params string[] helpArgs)
    {
        HelpOption.Names = helpArgs;
        return HelpOption;
    }

    /// <summary>
    /// Parses <paramref name="args"/>: <c>-x value</c>, <c>--name value</c> or <c>--name=value</c>; a bool option needs no value.
    /// Unknown options, missing or unconvertible values and missing required options are errors. When the help option is
    /// given, its callback gets the help text and required options are not asked for.
    /// </summary>
    public CommandLineParserResult Parse(string[] args)
    {
        bool hasErrors = false;
        var given = new HashSet<ICommandLineOption>();
        bool helpCalled = false;
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            string name = arg.StartsWith("--") ? arg[2..] : arg.StartsWith('-') && arg.Length > 1 ? arg[1..] : "";
            string? value = null;
            int eq = name.IndexOf('=');
            if (eq >= 0)
            {
                value = name[(eq + 1)..];
                name = name[..eq];
            }
            if (name.Length == 0)
            {
                hasErrors = true;
                continue;
            }
            if (HelpOption.Names.Contains(name))
            {
                helpCalled = true;
                continue;
            }
            var option = _options.FirstOrDefault(o => arg.StartsWith("--") ? o.LongName == name : name.Length == 1 && o.ShortName == name[0]);
            if (option == null)
            {
                hasErrors = true;
                continue;
            }
            if (value == null)
            {
                if (option.IsFlag)
                {
                    value = i + 1 < args.Length && bool.TryParse(args[i + 1], out _) ? args[++i] : "true";
                }
                else if (i + 1 < args.Length)
                {
                    value = args[++i];
                }
                else
                {
                    hasErrors = true;
                    continue;
                }
            }
            if (!option.Bind(value))
            {
                hasErrors = true;
                continue;
            }
            given.Add(option);
        }
        if (helpCalled)
        {
            HelpOption.ShowHelp(_options);
        }
        else
        {
            hasErrors |= _options.Any(o => o.IsRequired && !given.Contains(o));
        }
        return new CommandLineParserResult(hasErrors);
    }
}
