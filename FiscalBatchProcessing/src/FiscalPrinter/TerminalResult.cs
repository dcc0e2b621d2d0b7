namespace FiscalPrinter
{
    /// <summary>
    /// Outcome of a file or terminal operation: the kind of result and its text.
    /// </summary>
    internal class TerminalResult
    {
        public FiscalBatchProcessing.eErrorTypes ErrorType { get; private set; }
        public string Message { get; private set; }

        public TerminalResult(FiscalBatchProcessing.eErrorTypes errorType, string message)
        {
            ErrorType = errorType;
            Message = message;
        }
    }
}
