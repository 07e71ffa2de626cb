// Stand-in for the Microsoft Access engine (Jet/ACE) behind System.Data.OleDb, for Linux. The System.Data.OleDb package (11.0.0 is
// served) restores here, but its calls throw PlatformNotSupportedException off Windows and there is no Access engine for it to drive;
// this project gives the System.Data.OleDb types MdbEnc calls, over a plain stand-in database file instead of the Access format:
//   first line "Standard Jet DB" (no password) or "Standard Jet DB;PWD=<password>", then any content (left untouched).
// Open() checks the password given under "Jet OLEDB:Database Password" as the engine does ("Not a valid password." when it is wrong or
// missing), "Mode=Share Exclusive" locks the file, and ALTER DATABASE PASSWORD rewrites the first line (see OleDbCommand).
using System.Data.Common;
using System.Text;

namespace System.Data.OleDb;

/// <summary>A connection to one stand-in database file, named by "Data Source" in the connection string.</summary>
public sealed class OleDbConnection : IDisposable
{
    private const string Header = "Standard Jet DB";
    private const string PasswordField = ";PWD=";
    private FileStream? _file;
    private bool _exclusive;

    public OleDbConnection(string connectionString) => ConnectionString = connectionString;

    public string ConnectionString { get; }

    /// <summary>Opens the file (locked while open when the mode is "Share Exclusive") and checks its password.</summary>
    public void Open()
    {
        var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
        string path = builder.TryGetValue("Data Source", out var source) ? source.ToString()! : "";
        string password = builder.TryGetValue("Jet OLEDB:Database Password", out var given) ? given.ToString()! : "";
        _exclusive = builder.TryGetValue("Mode", out var mode)
            && (mode.ToString()!.Contains("Share Exclusive", StringComparison.OrdinalIgnoreCase) || mode.ToString() == "12");
        FileStream file;
        try
        {
            file = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, _exclusive ? FileShare.None : FileShare.ReadWrite);
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException || path.Length == 0)
        {
            throw new OleDbException($"Could not find file '{path}'.");
        }
        catch (IOException)
        {
            throw new OleDbException($"Could not use '{path}'; file already in use.");
        }
        try
        {
            if (ReadPassword(file, out _) != password)
            {
                throw new OleDbException("Not a valid password.");
            }
        }
        catch
        {
            file.Dispose();
            throw;
        }
        _file = file;
    }

    public void Close()
    {
        _file?.Dispose();
        _file = null;
    }

    public void Dispose() => Close();

    /// <summary>ALTER DATABASE PASSWORD: needs the file open exclusively and the old password; rewrites the first line.</summary>
    internal void ChangePassword(string newPassword, string oldPassword)
    {
        if (_file == null)
        {
            throw new InvalidOperationException("ExecuteNonQuery requires an open and available Connection. The connection's current state is Closed.");
        }
        if (!_exclusive)
        {
            throw new OleDbException("Cannot change password on a shared open database.");
        }
        if (ReadPassword(_file, out var rest) != oldPassword)
        {
            throw new OleDbException("Not a valid password.");
        }
        byte[] header = Encoding.UTF8.GetBytes(newPassword.Length == 0 ? Header : Header + PasswordField + newPassword);
        _file.SetLength(0);
        _file.Write(header);
        _file.Write(rest);
        _file.Flush();
    }

    /// <summary>The password in the file's first line ("" for none); <paramref name="rest"/> is all from the line end on.</summary>
    private static string ReadPassword(FileStream file, out byte[] rest)
    {
        file.Position = 0;
        using var memory = new MemoryStream();
        file.CopyTo(memory);
        byte[] content = memory.ToArray();
        int end = Array.IndexOf(content, (byte)'\n');
        end = end < 0 ? content.Length : end > 0 && content[end - 1] == '\r' ? end - 1 : end;
        rest = content[end..];
        string first = Encoding.UTF8.GetString(content, 0, end);
        if (first == Header)
        {
            return "";
        }
        if (first.StartsWith(Header + PasswordField, StringComparison.Ordinal))
        {
            return first[(Header.Length + PasswordField.Length)..];
        }
        throw new OleDbException($"Unrecognized database format '{file.Name}'.");
    }
}

/// <summary>An error the engine reports; its message is the engine's.</summary>
public sealed class OleDbException : DbException
{
    internal OleDbException(string message) : base(message)
    {
    }
}
