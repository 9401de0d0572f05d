namespace DataAccess.Services
{
    /// <summary>
    /// An external tool found in an *.extension_commands file: the assembly to start and what it
    /// is handed (the input file and/or its folder).
    /// </summary>
    public class ExternalToolDefinition
    {
        public string Name { get; set; }

        public string ToolTip { get; set; }

        public string AssemblyFile { get; set; }

        public bool PassInputFile { get; set; }

        public bool PassInputDirectory { get; set; }
    }
}
