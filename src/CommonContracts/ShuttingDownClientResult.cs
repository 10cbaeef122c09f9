/*
 * Outcome of a shutdown prompt, made by three factory methods; nullable annotations are on, so
 * Error is declared as possibly null.
 */
using System.Net.Http;

#nullable enable
namespace CommonContracts {
    internal class ShuttingDownClientResult
    {
        public bool DoShuttingDown { get; set; }

        public string? Error { get; set; }

        /// <summary>
        /// Error and cancel both leave DoShuttingDown false and differ only in Error, which holds
        /// the given text here and is empty in the other two factories.
        /// </summary>
        public static ShuttingDownClientResult FromError(string error)
        {
            return new ShuttingDownClientResult
            {
                DoShuttingDown = false,
                Error = error,
            };
        }

        public static ShuttingDownClientResult FromShuttingDown()
        {
            return new ShuttingDownClientResult
            {
                Error = string.Empty,
                DoShuttingDown = true,
            };
        }

        /// <summary>
        /// Error is empty rather than null, so a null check cannot tell a cancel from a shutdown.
        /// </summary>
        public static ShuttingDownClientResult FromCancel()
        {
            return new ShuttingDownClientResult
            {
                Error = string.Empty,
                DoShuttingDown = false,
            };
        }
    }
}
