namespace AGATHA.Pipeline
{
    /// <summary>
    /// Describes an object that handles input values of type <typeparamref name="TContext"/>.
    /// </summary>
    /// <typeparam name="TContext">A child type implementation of <see cref="IContext"/></typeparam>
    public interface IRequestHandler<TContext>
        where TContext: IContext
    {
        /// <summary>
        /// Submits a value for processing.
        /// </summary>
        /// <param name="request">The input <see cref="IContext"/> value.</param>
        void HandleRequest(TContext request);
    }
}
