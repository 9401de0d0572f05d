namespace DataAccess.Interfaces
{
    /// <summary>
    /// Typed factory interface for objects of given class.
    /// </summary>
    /// <typeparam name="T">Type of the object.</typeparam>
    public interface IAbstractFactory<out T> : IAbstractFactory
    {
        /// <summary>
        /// Creates instance of the item.
        /// </summary>
        /// <returns>Instance of the item.</returns>
        T GetInstance();
    }
}
