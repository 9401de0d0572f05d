using System;

namespace AGATHA
{
    /// <summary>
    /// The main program's command line: "--profile P" picks the profile, "--batchName B" names a
    /// workflow of that profile to start (the viewer's CN-reference step 2 hands over both), and
    /// "--hiddenTestFeature" turns on the dashboard's rerun. Names are matched ignoring case; a
    /// value is the argument after its name.
    /// </summary>
    public class StartupArguments
    {
        public string Profile { get; private set; }

        public string BatchName { get; private set; }

        public bool HiddenTestFeature { get; private set; }

        public static StartupArguments Parse(string[] args)
        {
            var result = new StartupArguments();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("--profile", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    result.Profile = args[++i];
                }
                else if (args[i].Equals("--batchName", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    result.BatchName = args[++i];
                }
                else if (args[i].Equals("--hiddenTestFeature", StringComparison.OrdinalIgnoreCase))
                {
                    result.HiddenTestFeature = true;
                }
            }
            return result;
        }
    }
}
