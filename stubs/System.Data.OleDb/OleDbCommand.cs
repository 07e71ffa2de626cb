// Stand-in for System.Data.OleDb.OleDbCommand over the Access-engine stand-in (see OleDbConnection.cs): of Access SQL it knows only
// the statement MdbEnc sends, ALTER DATABASE PASSWORD <new> <old>, each password [in brackets], a plain word, or NULL for none.
using System.Text.RegularExpressions;

namespace System.Data.OleDb;

/// <summary>One statement run on an open <see cref="OleDbConnection"/>.</summary>
public sealed partial class OleDbCommand(string cmdText, OleDbConnection connection) : IDisposable
{
    [GeneratedRegex(@"^\s*ALTER\s+DATABASE\s+PASSWORD\s+(\[[^\]]*\]|\S+)\s+(\[[^\]]*\]|\S+)\s*;?\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex AlterPassword();

    /// <summary>Runs the statement; other statements fail as the engine fails them. Returns the rows affected (none).</summary>
    public int ExecuteNonQuery()
    {
        var match = AlterPassword().Match(cmdText);
        if (!match.Success)
        {
            throw new OleDbException("Invalid SQL statement; expected 'DELETE', 'INSERT', 'PROCEDURE', 'SELECT', or 'UPDATE'.");
        }
        connection.ChangePassword(Password(match.Groups[1].Value), Password(match.Groups[2].Value));
        return 0;
    }

    /// <summary>Holds nothing of its own to release; there as on the engine's command.</summary>
    public void Dispose() { }

    private static string Password(string token) =>
        token.StartsWith('[') ? token[1..^1] : token.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? "" : token;
}
