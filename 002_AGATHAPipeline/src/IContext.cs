namespace AGATHA.Pipeline
{
    /// <summary>
    /// Describes an object that can interact with the chain execution.
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// Gets the value indicating the chain termination state.
        /// </summary>
        bool Terminated { get; }

        /// <summary>
        /// Must handle the starting of the finalization phase.
        /// </summary>
        void StartFinalize();

        /// <summary>
        /// Must handle the completion of the finalization phase.
        /// </summary>
        void EndFinalize();
    }
}
