namespace Encore.Exception
{
    /// <summary>
    /// The exception raised by Encore code.
    /// </summary>
    public class EncoreNetException : System.Exception
    {
        /// <summary>
        /// Creates a new EncoreNetException with a message
        /// </summary>
        public EncoreNetException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new EncoreNetException with a message and the exception that caused it
        /// </summary>
        public EncoreNetException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
