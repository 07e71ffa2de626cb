/*
 * Holds command-line values: password, input and output paths, encrypt/decrypt flags and integer
 * salt.
 */
namespace MdbEnc;

public class ApplicationArguments
{
    public string? Password { get; set; }
    public string? FilePath { get; set; }
    public string? OutFilePath { get; set; }
    public bool Encrypt { get; set; }
    public bool Decrypt { get; set; }
    public int Salt { get; set; }
}
