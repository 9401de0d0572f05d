using System;

namespace AGATHA_Resources
{
    /// <summary>
    /// A command with a name for the menu or list that shows it.
    /// </summary>
    public class NamedGenericCommand : GenericCommand
    {
        public NamedGenericCommand(string commandName, Action execute)
            : base(execute)
        {
            CommandName = commandName;
        }

        public string CommandName { get; }
    }
}
