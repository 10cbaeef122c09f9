/*
 * Outcome of a mandatory update prompt, made by three factory methods that each set both
 * properties.
 */
using System.Net.Http;

namespace CommonContracts
{
    internal class MandatoryUpdateFormResult
    {
        public bool DoUpdate { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// Error and cancel both leave DoUpdate false, and callers tell them apart by Error, which
        /// holds the given text here and is empty in the other two factories.
        /// </summary>
        public static MandatoryUpdateFormResult FromError(string error)
        {
            return new MandatoryUpdateFormResult
            {
                DoUpdate = false,
                Error = error,
            };
        }

        /// <summary>
        /// This is the one factory of the three that sets DoUpdate to true; Error is empty rather
        /// than null.
        /// </summary>
        public static MandatoryUpdateFormResult FromUpdate()
        {
            return new MandatoryUpdateFormResult()
            {
                Error = string.Empty,
                DoUpdate = true
            };
        }

        public static MandatoryUpdateFormResult FromCancel()
        {
            return new MandatoryUpdateFormResult()
            {
                Error = string.Empty,
                DoUpdate = false,
            };
        }
    }
}
