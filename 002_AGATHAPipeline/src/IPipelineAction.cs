namespace AGATHA.Pipeline
{
    /// <summary>
    /// Describes the act of execution against a <see cref="IContext"/> implementation. Implementing objects should
    /// strive to be stateless.
    /// </summary>
    /// <typeparam name="TContext">A child type implementation of <see cref="IContext"/></typeparam>
    public interface IPipelineAction<TContext>
        where TContext: IContext
    {
        /// <summary>
        /// Gets the logical name for this <see cref="IPipelineAction{TContext}"/> implementing object.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Performs the registered action to the input value.
        /// </summary>
        /// <param name="context">The <see cref="IContext"/> to be used as input for the execution.</param>
        void Execute(TContext context);
    }
}
