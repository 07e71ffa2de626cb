using Fclp;
using System.Runtime.Versioning;

namespace MdbEnc;

internal static class CliTools
{

    [SupportedOSPlatform("windows")]
    internal static FluentCommandLineParser<ApplicationArguments> CreateCliParser()
    {
        var p = new FluentCommandLineParser<ApplicationArguments>();
        p.Setup(arg => arg.Password)
        .As('p', "password")
        .WithDescription(Opt.password_help);
        p.Setup(arg => arg.FilePath)
        .As('f', "filePath")
        .WithDescription(Opt.file_path_help)
        .Required();
        p.Setup(arg => arg.OutFilePath)
        .As('o', "output");
        p.Setup(arg => arg.Encrypt)
        .As('e', "encrypt")
        .Callback(_ => { p.Object.Encrypt = true; })
        .WithDescription(Opt.encryption_help);
        p.Setup(arg => arg.Decrypt)
        .As('d', "decrypt")
        .Callback(_ => { p.Object.Decrypt = true; })
        .WithDescription(Opt.Decrypt_help);
        p.Setup(arg => arg.Salt)
        .As('s', "salt")
        .Required();
        p.SetupHelp("?", "help")
        .Callback(text => Console.WriteLine(text));

        return p;
    }

    [SupportedOSPlatform("windows")]
    public static bool Init(string[] args, out ApplicationArguments? options, out int errorCode)
    {

        options = null;
        var p = CreateCliParser();
        //Parse the arguments
        var r = p.Parse(args);
        if (r.HasErrors)
        {
            Console.WriteLine(Opt.Command_keys_are_incorrect);
            p.HelpOption.ShowHelp(p.Options);
            errorCode = (int)ExitCode.CommandKeysAreIncorrect;
            return false;
        }
        options = p.Object;
        errorCode = (int)ExitCode.Ok;
        return true;
    }
}
