using System.Data.OleDb;
using System.Runtime.Versioning;

namespace MdbEnc;

enum ExitCode
{
    CommandKeysAreIncorrect = 5,
    Ok = 0,
    DbInvalid = 7,
    PassInvalid = 2,
    UndefinedError = 1,
    OutputFileInvalid = 3,
    AlreadyDone = 8
}

internal static class Program
{
    [SupportedOSPlatform("windows")]
    public static int Main(string[] args)
    {
        if (!CliTools.Init(args, out var options, out int initErrorCode))
        {
            Pause("Cli init failed");
            return initErrorCode;
        }
        if (!File.Exists(options!.FilePath))
        {
            return (int)ExitCode.Ok;
        }

        if (!IsEncrypted(out var encrypted, options.FilePath!))
        {
            Pause(nameof(IsEncrypted) + " failed to determine db status");
            return (int)ExitCode.DbInvalid;
        }

        if (!string.IsNullOrWhiteSpace(options.OutFilePath))
        {
            if (CreateOutputFile(options!))
            {
                options.FilePath = options.OutFilePath;
            }
            else
            {
                return (int)ExitCode.OutputFileInvalid;
            }
        }

        string? connectionString = null;
        string cmdText;
        int errorCode;
        if (!string.IsNullOrWhiteSpace(options.Password))
        {
            if (encrypted)
            {
                if (options.Encrypt)
                {
                    return (int)ExitCode.AlreadyDone;
                }
                ConfigureDecrypt(options.Password!, options, ref connectionString, out cmdText);
            }
            else
            {
                if (options.Decrypt)
                {
                    return (int)ExitCode.AlreadyDone;
                }
                ConfigureEncrypt(options.Password!, options, ref connectionString, out cmdText);
            }
            errorCode = ExecuteCommand(connectionString, cmdText);
        }
        else
        {
            var stored = File.ReadAllBytes("fac");
            int storedFactor = stored.Aggregate(0, (current, saltByte) => current ^ saltByte);
            if (encrypted)
            {
                if (options.Encrypt)
                {
                    return (int)ExitCode.AlreadyDone;
                }

                bool any = GetDateFactors(File.GetLastWriteTime(options.FilePath!))
                .Select(timeFactor => CalcPass(storedFactor, timeFactor, options.Salt))
                .Any(p =>
                {
                    ConfigureDecrypt(p, options, ref connectionString, out cmdText);
                    return ExecuteCommand(connectionString, cmdText) == (int)ExitCode.Ok;
                });
                errorCode = any ? (int)ExitCode.Ok : (int)ExitCode.UndefinedError;
                Pause(any ? "File was decrypted" : "Decryption failed");
            }
            else
            {
                if (options.Decrypt)
                {
                    return (int)ExitCode.AlreadyDone;
                }

                var m = GetDateFactors(DateTime.Now);
                ConfigureEncrypt(CalcPass(storedFactor, m.First(), options.Salt), options, ref connectionString, out cmdText);
                errorCode = ExecuteCommand(connectionString, cmdText);
            }
        }

        Pause("Procedure finished with code " + (ExitCode)errorCode);
        return errorCode;
    }

    private static void Pause(string message = "")
    {
#if DEBUG
        _ = Console.ReadKey();
#endif //DEBUG        
    }
    private static void ConfigureEncrypt(string pass, ApplicationArguments options, ref string? connectionString, out string cmdText)
    {
        cmdText = string.Format(Opt.commandOpen, pass);
        connectionString = string.Format(Opt.connectionStringOpen, options.FilePath);
    }
    private static void ConfigureDecrypt(string pass, ApplicationArguments options, ref string? connectionString, out string cmdText)
    {
        cmdText = string.Format(Opt.commandEnc, pass);
        connectionString = string.Format(Opt.connectionStringEnc, options.FilePath, pass);
    }
    private static bool CreateOutputFile(ApplicationArguments options)
    {
        try
        {
            File.Copy(options.FilePath!, options.OutFilePath!);
        }
        catch (IOException)
        {

            Pause("File is incorrect or busy.");
            return false;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Pause("Undefined error during the temp file creation");
            return false;
        }

        return true;
    }
    private static string CalcPass(int storedFactor, int timeFactor, int renvetroFactor) =>
    ((storedFactor << storedFactor | storedFactor) << storedFactor ^ storedFactor ^ timeFactor ^ renvetroFactor).ToString();
    [SupportedOSPlatform("windows")]
    private static int ExecuteCommand(string? connectionString, string cmdText)
    {
        if (connectionString == null)
        {
            return (int)ExitCode.OutputFileInvalid;
        }
        OleDbConnection connection = new(connectionString);

        using OleDbCommand command = new(cmdText, connection);
        try
        {
            connection.Open();
            command.ExecuteNonQuery();
        }
        catch (OleDbException e)
        {
            Pause("oledb failed to execute command " + cmdText + " to the following source: " + connectionString);
            return e.Message.Contains(Opt.password_error) || e.Message.Contains(Opt.No_es_una_contraseña_válida)
                ? (int)ExitCode.PassInvalid
                : (int)ExitCode.DbInvalid;

        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            Pause("General error during oledb execution");
            return (int)ExitCode.UndefinedError;
        }
        finally
        {
            connection.Close();
            connection.Dispose();
        }


        Pause("ExecuteCommand finished successfully");
        return (int)ExitCode.Ok;
    }
    [SupportedOSPlatform("windows")]
    internal static bool IsEncrypted(out bool encrypted, string filePath)
    {
        encrypted = false;
        OleDbConnection? connection = null;
        try
        {
            connection = new OleDbConnection(string.Format(Opt.connectionStringOpen, filePath));
            connection.Open();
        }
        catch (OleDbException e)
        {
            if (e.Message.Contains(Opt.password_error) || e.Message.Contains(Opt.No_es_una_contraseña_válida))
            {
                encrypted = true;
                return true;
            }
            return false;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return false;
        }
        finally
        {
            connection?.Close();//to not throw at connection.Dispose() if connection is null
            connection?.Dispose();
        }
        return true;
    }
    private static IEnumerable<int> GetDateFactors(DateTime moment)
    {
        return new[]{GetDateFactor(moment),
                GetDateFactor(moment - TimeSpan.FromMinutes(1)),
                GetDateFactor(moment + TimeSpan.FromMinutes(1)),
                GetDateFactor(moment - TimeSpan.FromMinutes(2)),
                GetDateFactor(moment + TimeSpan.FromMinutes(2))};
    }

    private static int GetDateFactor(DateTime moment)
    {
        return moment.Year * moment.Month * moment.Day * moment.Hour * moment.Minute;
    }
}
