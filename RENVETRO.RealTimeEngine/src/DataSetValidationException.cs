/*
 * Defines an exception that carries a failed DataSetValidationResult and builds its message from
 * the result's error codes and fields, so the message stays readable while callers can still
 * inspect Result.
 */
namespace RENVETRO.RealTimeEngine
{
    public sealed class DataSetValidationException : Exception
    {
        public DataSetValidationResult Result { get; }

        public DataSetValidationException(DataSetValidationResult result)
            : base(BuildMessage(result))
        {
            Result = result ?? throw new ArgumentNullException(nameof(result));
        }

        public DataSetValidationException(DataSetValidationResult result, Exception innerException)
            : base(BuildMessage(result), innerException)
        {
            Result = result ?? throw new ArgumentNullException(nameof(result));
        }

        // Message carries the structured error codes.
        private static string BuildMessage(DataSetValidationResult result)
        {
            if (result is null) throw new ArgumentNullException(nameof(result));
            // An empty error list gives the generic message with no summary, instead of a trailing
            // colon and nothing after it.
            if (result.Errors.Count == 0) return "Data set validation failed.";

            // Errors without a Field are listed by code alone.
            var summary = string.Join(", ", result.Errors.Select(e =>
                string.IsNullOrEmpty(e.Field)
                    ? e.Code
                    : $"{e.Code}({e.Field})"));
            // Example: errors ("E1", "bad", "Name") and ("E2", "bad", null) give "Data set
            // validation failed: E1(Name), E2."
            return $"Data set validation failed: {summary}.";
        }
    }
}
