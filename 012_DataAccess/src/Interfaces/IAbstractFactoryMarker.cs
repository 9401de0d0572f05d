namespace DataAccess.Interfaces
{
    /// <summary>
    /// Marks a factory class; each factory declares its own GetInstance, typed as
    /// IAbstractFactory&lt;T&gt; or with the arguments it needs.
    /// </summary>
    public interface IAbstractFactory
    {
    }
}
