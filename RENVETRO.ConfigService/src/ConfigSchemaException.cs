using System;

namespace RENVETRO.ConfigService
{
    /// <summary>
    /// Exception thrown when a deserialized configuration object does not match
    /// the expected schema.
    /// </summary>
    public sealed class ConfigSchemaException : Exception
    {
        /// <summary>
        /// The only constructor, so every instance needs a message and cause, both passed unchanged
        /// to Exception.
        /// </summary>
        public ConfigSchemaException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
