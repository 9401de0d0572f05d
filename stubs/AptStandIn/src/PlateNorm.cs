// Part of the stand-in for the analysis executables (see Program.cs): apt-summary-plate-norm.

namespace AptStandIn
{
    internal static class PlateNorm
    {
        public static void Run(Run run)
        {
            throw new StandInException("apt-summary-plate-norm is not available.");
        }
    }
}
