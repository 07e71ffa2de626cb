/*
 * Builds a fluent command-line parser bound to ApplicationArguments and runs it over the program's
 * arguments. Init creates the parser and parses. On any parse error it prints a message and the
 * help text, then returns false with the CommandKeysAreIncorrect code. Otherwise it returns true
 * with the populated arguments object.
 */
using Fclp;
using System.Runtime.Versioning;

namespace MdbEnc;

internal static class CliTools
{

    [SupportedOSPlatform("windows")]
    internal static FluentCommandLineParser<ApplicationArguments> CreateCliParser()
    {
        var parser = new FluentCommandLineParser<ApplicationArguments>();
        parser.Setup(arg => arg.Password)
        .As('p', "password")
        .WithDescription(Opt.password_help);
        parser.Setup(arg => arg.FilePath)
        .As('f', "filePath")
        .WithDescription(Opt.file_path_help)
        .Required();
        parser.Setup(arg => arg.OutFilePath)
        .As('o', "output");
        // Each time the switch is parsed, the callback writes true straight onto the parser's
        // bound object.
        parser.Setup(arg => arg.Encrypt)
        .As('e', "encrypt")
        .Callback(_ => { parser.Object.Encrypt = true; })
        .WithDescription(Opt.encryption_help);
        parser.Setup(arg => arg.Decrypt)
        .As('d', "decrypt")
        .Callback(_ => { parser.Object.Decrypt = true; })
        .WithDescription(Opt.Decrypt_help);
        // Salt and file path are both required, so leaving out either makes Parse report errors.
        parser.Setup(arg => arg.Salt)
        .As('s', "salt")
        .Required();
        parser.SetupHelp("?", "help")
        .Callback(text => Console.WriteLine(text));

        return parser;
    }

    [SupportedOSPlatform("windows")]
    public static bool Init(string[] args, out ApplicationArguments? options, out int errorCode)
    {

        // Options stays null whenever Init returns false.
        options = null;
        var parser = CreateCliParser();
        //Parse the arguments
        var result = parser.Parse(args);
        if (result.HasErrors)
        {
            Console.WriteLine(Opt.Command_keys_are_incorrect);
            parser.HelpOption.ShowHelp(parser.Options);
            errorCode = (int)ExitCode.CommandKeysAreIncorrect;
            return false;
        }
        options = parser.Object;
        errorCode = (int)ExitCode.Ok;
        return true;
    }
}
