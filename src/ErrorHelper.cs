using System;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Helper class to throw exception with HRESULTS.
    /// </summary>
    public static class ErrorHelper
    {
        /// <summary>
        /// Throws for any value above 1, showing the code in uppercase hex.
        /// </summary>
        public static void VerifySucceeded(uint hresult)
        {
            if (hresult > 1)  // 0 or 1 are the only acceptable values.
            {
                throw new Exception("Failed with HRESULT: " + hresult.ToString("X"));
            }
        }
    }
}
