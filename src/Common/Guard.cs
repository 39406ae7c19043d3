/*
 * Offers one static argument check that throws ArgumentNullException for a null reference, naming
 * the parameter when a name is given.
 */
using System;

namespace Ixdalin.Ace.ManagedDialogs.Common
{
    public static class Guard
    {
        /// <summary>Throws a <see cref="T:System.ArgumentNullException"/> if the parameter is null.</summary>
        public static void NotNull<T>(T parameter, string parameterName) where T : class
        {
            if (parameter == null)
            {
                throw parameterName != null ? new ArgumentNullException(parameterName) : new ArgumentNullException();
            }
        }
    }
}
