/*
 * Declares the factory contract for building an analysis result view model from one analysis
 * result.
 */
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Analysis
{
    public interface IAGATHAAnalysisResultVMFactory : IAbstractFactory
    {
        AGATHAAnalysisResultVM GetInstance(IAnalysisResult analysisResult);
    }
}
