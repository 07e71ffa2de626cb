/*
 * Defines a validation outcome as a list of errors, where an empty list means valid. A single
 * shared Success instance stands for every error-free result, and the Failure factories build
 * results from one error or from many.
 */
namespace RENVETRO.RealTimeEngine
{
    public sealed class DataSetValidationResult
    {
        /// <summary>
        /// Shared empty result reused by Success and by Failure when it is given no errors.
        /// </summary>
        private static readonly DataSetValidationResult _success =
            new DataSetValidationResult(Array.Empty<DataSetValidationError>());

        public static DataSetValidationResult Success => _success;

        public bool IsValid => Errors.Count == 0;

        public IReadOnlyList<DataSetValidationError> Errors { get; }

        public DataSetValidationResult(IReadOnlyList<DataSetValidationError> errors)
        {
            Errors = errors ?? throw new ArgumentNullException(nameof(errors));
        }

        public static DataSetValidationResult Failure(IEnumerable<DataSetValidationError> errors)
        {
            if (errors is null) throw new ArgumentNullException(nameof(errors));
            var arr = errors.ToArray();
            // The errors are copied into an array, so later changes to the source do not reach the
            // result. An empty input returns Success, so Failure(empty) has IsValid true.
            return arr.Length == 0 ? _success : new DataSetValidationResult(arr);
        }

        public static DataSetValidationResult Failure(DataSetValidationError error)
        {
            if (error is null) throw new ArgumentNullException(nameof(error));
            // Always exactly one error, so this result is never valid.
            return new DataSetValidationResult(new[] { error });
        }
    }
}
