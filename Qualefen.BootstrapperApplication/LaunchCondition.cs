namespace Qualefen.BootstrapperApplication
{
   /// <summary>
    /// Stores a condition and associated failure message to be evaluated before starting the bootstrap process.
    /// </summary>
    public sealed class LaunchCondition
    {
        /// <summary>
        /// Gets the condition to evaluate.
        /// </summary>
        public string Condition { get; set; }

        /// <summary>
        /// Gets the message to display when the result of evaluating the condition is false.
        /// </summary>
        public string FailureMessage { get; set; }
    }
}
