/*
 * Declares a named, versioned analysis configuration for an array type, with its config path,
 * default and visibility flags, workflows, steps and a Clone method.
 */
using System;
using System.Collections.Generic;

namespace DataAccess.Configuration
{
    public interface IAnalysisConfiguration
    {
        string Name { get; set; }

        string ConfigPath { get; set; }

        string ArrayType { get; set; }

        string Version { get; set; }

        bool IsDefault { get; set; }

        bool Visible { get; set; }

        List<WorkflowMode> Workflows { get; set; }

        List<Step> Steps { get; set; }

        IAnalysisConfiguration Clone();
    }
}
