/*
 * Exposes the external tool definitions as a mutable List.
 */
using System.Collections.Generic;

namespace DataAccess.Services
{
    public interface IExternalToolsService
    {
        List<ExternalToolDefinition> ExternalTools { get; }
    }

}
