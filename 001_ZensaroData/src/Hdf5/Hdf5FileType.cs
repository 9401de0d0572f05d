/*
 * Names HDF5 file kinds; UNKNOWN comes first, so it is the enum's default value.
 */
namespace Zensaro.Data.Hdf5
{
   public enum Hdf5FileType
   {
      UNKNOWN,
      APT1_REF_MODEL,
      APT1_5_REF_MODEL,
      APT2_REF_MODEL,
      APT2_RESULT
   };
}
