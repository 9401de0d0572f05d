/*
 * Declares an analysis step with a name, display text and analysis files.
 */
using System.Collections.Generic;

namespace DataAccess.Configuration
{
    public interface IStep
    {
        string Name { get; set; }

        string Display { get; set;  }

        List<AnalysisFile> AnalysisFiles { get; set; }
    }
}
