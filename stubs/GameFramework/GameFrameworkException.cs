// Small replacement of GameFramework: GameFrameworkException.
using System;

namespace GameFramework
{
    /// <summary>
    /// Lacks GameFramework's parameterless and serialization constructors.
    /// </summary>
    public class GameFrameworkException : Exception
    {
        public GameFrameworkException(string message) : base(message)
        {
        }

        public GameFrameworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
