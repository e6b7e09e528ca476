/*
 * Process-wide values shared by the libraries: the random source, the degree-to-radian factor, the
 * unit-test switch, and the registry that tells long-lived worker threads that the program's
 * culture changed (the host fires CultureEvents.CultureChanged with the new CultureInfo as the
 * payload).
 */
using System;

namespace GARSALIA.Core
{
    public static class Globals
    {
        public static GARSALIAThreadSafeRandom Rand { get; } = new GARSALIAThreadSafeRandom();

        public const double DegreesToRadians = Math.PI / 180.0;

        /// <summary>
        /// When set before MemoryUtilities is first touched (by a test run), it keeps
        /// MemoryUtilities from starting its operating-system monitor.
        /// </summary>
        public static bool InUnitTest { get; set; }

        public static EventManagerWithParameter<CultureEvents> CultureChangedEvent { get; } = new EventManagerWithParameter<CultureEvents>(CultureEvents.Disposed);
    }
}
