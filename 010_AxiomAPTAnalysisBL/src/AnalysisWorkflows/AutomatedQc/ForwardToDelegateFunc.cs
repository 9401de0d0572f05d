/*
 * Adapts a delegate that reports success as a bool into a named pipeline action, and terminates
 * the context when the delegate returns false.
 */
using AGATHA.Pipeline;
using System;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc
{
    class ForwardToDelegateFunc : IPipelineAction<IAutomatedQcContext>
    {
        private string _name;
        private double _stepWeight;
        private Func<IAutomatedQcContext, bool> _func;

        /// <summary>
        /// When true, a failure passes a null message to Terminate, so no result message is added
        /// and Workflow.Message keeps whatever the delegate set. When false, a generic "Error
        /// running" message is recorded instead.
        /// </summary>
        private bool _useDelegateErrorMsg = true;

        public ForwardToDelegateFunc(string name, double stepWeight, Func<IAutomatedQcContext, bool> action)
        {
            _name = name;
            _stepWeight = stepWeight;
            _func = action;
        }

        public ForwardToDelegateFunc(string name, double stepWeight, bool useDelegateErrorMsg, Func<IAutomatedQcContext, bool> action) : this(name, stepWeight, action)
        {
            _useDelegateErrorMsg = useDelegateErrorMsg;
        }

        public string Name
        {
            get { return _name; }
        }

        public void Execute(IAutomatedQcContext context)
        {
            if (!_func(context))
            {
                var errorMsg = _useDelegateErrorMsg ? null : "Error running " + _name;
                context.Terminate(errorMsg, null);
            }
        }
    }
}
