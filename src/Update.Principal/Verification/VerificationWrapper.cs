using System;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Verification
{
    /// <summary>
    /// The Torritix signature check of downloaded catalogs and tools, that never throws. Under Mono, CAB files are
    /// checked by <see cref="CabinetSignature"/>; everything else by <see cref="VerificationProvider"/>.
    /// </summary>
    public static class VerificationWrapper
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(VerificationWrapper));

        /// <summary>
        /// Determines whether a file carries a valid Torritix Authenticode signature.
        /// </summary>
        /// <param name="filePath">The file (EXE, DLL, CAB).</param>
        /// <returns>true if it is signed by Torritix; false if not, or if the check failed.</returns>
        public static bool SafeIsTorritixSigned(string filePath)
        {
            try
            {
                if (CabinetSignature.IsNeeded && CabinetSignature.IsCabinet(filePath))
                {
                    return CabinetSignature.IsTorritixSigned(filePath);
                }

                return VerificationProvider.IsTorritixSigned(filePath);
            }
            catch (Exception ex)
            {
                _Logger.Error($"The signature of [{filePath}] could not be checked: {ex.Message}", ex);
                return false;
            }
        }
    }
}
