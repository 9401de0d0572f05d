using System;

namespace AGATHA.Pipeline
{
    /// <summary>
    /// Describes an <see cref="IRequestHandler{TContext}"/> that executes <see cref="IPipelineAction{TContext}"/>s.
    /// </summary>
    /// <typeparam name="TContext">A child type implementation of <see cref="IContext"/></typeparam>
    public abstract class RequestHandler<TContext>
        : IRequestHandler<TContext>
        where TContext: IContext
    {
        /// <summary>
        /// Submits the given <see cref="IContext"/> value for processing by the <see cref="IPipelineAction{TContext}"/>.
        /// </summary>
        /// <param name="context">The input <see cref="IContext"/> value.</param>
        public abstract void HandleRequest(TContext context);

        /// <summary>
        /// Gets the <see cref="IPipelineAction{TContext}"/> assigned to the <see cref="RequestHandler{TContext}"/>.
        /// </summary>
        protected IPipelineAction<TContext> Action
        {
            // The action is set once in the constructor, so derived handlers always see a non-null
            // value.
            get; 
            private set;
        }

        /// <summary>
        /// Constructs an instance of <see cref="RequestHandler{TContext}"/>.
        /// </summary>
        /// <param name="action">The <see cref="IPipelineAction{TContext}"/> to use.</param>
        /// <exception cref="ArgumentNullException">
        /// Instance will throw <see cref="ArgumentNullException"/> when the <paramref name="action"/> value is
        /// <code>null</code>.
        /// </exception>
        public RequestHandler(IPipelineAction<TContext> action)
        {
            // A null action fails here when the handler is built rather than later inside
            // HandleRequest, so derived classes can call Action without checking it for null.
            Action = action ?? throw new ArgumentNullException(nameof(action));
        }
    }
}
