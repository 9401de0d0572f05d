/*
 * Lets a dialog check its input, returning error text through error.
 */
namespace DataAccess.Services
{
    public interface IValidateDialog
    {
        bool Validate(out string error);
    }
}
