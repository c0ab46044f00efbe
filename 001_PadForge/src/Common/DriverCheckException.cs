namespace PadForge.Common
{
    /// <summary>
    /// Thrown when the driver check itself could not be completed.
    /// Carries the kind of failure, a detail text and the captured output.
    /// </summary>
    public sealed class DriverCheckException : System.Exception
    {
        public DriverCheckFailure Failure { get; }
        public string Detail { get; }
        public string Output { get; }

        public DriverCheckException(
            DriverCheckFailure failure,
            string message,
            string detail = null,
            string output = null,
            System.Exception inner = null)
            : base(message, inner)
        {
            Failure = failure;
            // Null detail and output become empty strings, so readers never need a null check. The
            // message goes to the base class unchanged.
            Detail = detail ?? string.Empty;
            Output = output ?? string.Empty;
        }
    }
}
