/*
 * Cleans a raw model name: it trims whitespace, drops trailing 'x' characters for one name prefix,
 * cuts at the first NUL and strips stray control characters and '@' from both ends. The cleaned
 * text is returned only if it is non-blank and differs from the input, ignoring case. Otherwise
 * the raw input comes back with isChanged false.
 */
using System;

namespace Utils
{
    public static class ModelNameFormatExtension
    {
        public static string? CleanModelName(this string? rawModelName, out bool isChanged)
        {
            var name = rawModelName?.Trim();
            
            if(name is not null && name.StartsWith("BFM II"))
            {
                name = name.TrimEnd('x');
            }
            // Keeps only the text before the first NUL, so "ABC\0junk" becomes "ABC".
            var modelName = name?[..(name.IndexOf('\0') is -1 ? name.Length : name.IndexOf('\0'))];
            for (int i =0; i<5; i++)
            {
                modelName = modelName?.Trim('\x05', '\x15', '\x01', '\0', '@');
            }
            isChanged = !string.IsNullOrWhiteSpace(modelName) && !string.Equals(rawModelName, modelName, StringComparison.OrdinalIgnoreCase);
            return isChanged? modelName: rawModelName;
        }
    }
}
