using System;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA.Pipeline
{
    /// <summary>
    /// Serves as the designated handler for a given <see cref="TContext"/> value.
    /// </summary>
    /// <typeparam name="TContext">The input type for the pipeline.</typeparam>
    public sealed class Chain<TContext>
        where TContext: IContext
    {
        /// <summary>
        /// Gets the value, indicating if the chain instance is empty.
        /// </summary>
        public bool Empty
        {
            // Only the main handlers count here, so a chain holding nothing but checks or
            // finalizers still reports itself as empty.
            get { return !_handlers.Any(); }
        }

        /// <summary>
        /// Adds the <see cref="IRequestHandler{TContext}"/> to the list of main handlers to execute.
        /// </summary>
        /// <param name="handler">The <see cref="IRequestHandler{TContext}"/> to run.</param>
        public void AddHandler(IRequestHandler<TContext> handler)
        {
            _handlers.Add(handler);
        }

        /// <summary>
        /// Adds the <see cref="IRequestHandler{TContext}"/> to the list of handlers to execute before any others.
        /// </summary>
        /// <param name="handler">The <see cref="IRequestHandler{TContext}"/> to run.</param>
        public void AddCheck(IRequestHandler<TContext> handler)
        {
            _checks.Add(handler);
        }

        /// <summary>
        /// Adds the <see cref="IRequestHandler{TContext}"/> to the list of handlers to execute after all others have
        /// been executed.
        /// </summary>
        /// <param name="handler">The <see cref="IRequestHandler{TContext}"/> to run.</param>
        public void AddFinalizer(IRequestHandler<TContext> handler)
        {
            _finalizers.Add(handler);
        }

        /// <summary>
        /// Executes the registered handlers, according to the type and order of registration.
        /// </summary>
        /// <param name="context">The input to the chain execution.</param>
        public void Execute(TContext context)
        {
            // A check that terminates the context returns at once, so no main handler, finalizer
            // or finalize call runs for that request.
            foreach(IRequestHandler<TContext> handler in _checks)
            {
                handler.HandleRequest(context);
                if (context.Terminated)
                {
                    return;
                }
            }
            // Exceptions are held rather than thrown so the finalize phase always runs after the
            // main handlers, even when one of them fails.
            Exception caught = null;
            Exception lateCaught = null;
            try
            {
                // The first handler to terminate the context stops the loop, and the ones
                // registered after it are skipped.
                foreach (IRequestHandler<TContext> handler in _handlers)
                {
                    handler.HandleRequest(context);
                    if (context.Terminated)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                caught = ex;
            }

            // StartFinalize runs whether the main handlers finished, terminated early or threw.
            context.StartFinalize();
            try
            {
                // An exception from one finalizer skips the finalizers after it, but EndFinalize
                // is still called.
                foreach (IRequestHandler<TContext> handler in _finalizers)
                {
                    handler.HandleRequest(context);
                }
            }
            catch (Exception ex)
            {
                lateCaught = ex;
            }
            context.EndFinalize();

            // Any exceptions should be handled in the calling code when and if the caller
            // is prepared to do so. This ensures that things get logged in the case of an outer 
            // exception handler is present.
            if (caught != null)
            {
                // If both phases threw, only the main handler's exception reaches the caller.
                // Rethrowing the stored exception this way replaces its original stack trace.
                throw caught;
            }
            if (lateCaught != null)
            {
                throw lateCaught;
            }
        }

        /// <summary>
        /// Each list runs in the order its handlers were added.
        /// </summary>
        private List<IRequestHandler<TContext>> _checks = new List<IRequestHandler<TContext>>();
        private List<IRequestHandler<TContext>> _handlers = new List<IRequestHandler<TContext>>();
        private List<IRequestHandler<TContext>> _finalizers = new List<IRequestHandler<TContext>>();
    }
}
