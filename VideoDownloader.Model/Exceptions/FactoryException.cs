using System;

namespace VideoDownloader.Model.Exceptions
{
    /// <summary>
    /// A factory was given parameters it cannot build from, or built another type than asked.
    /// </summary>
    public class FactoryException : Exception
    {
        public FactoryException(string message)
            : base(message)
        {
        }
    }
}
