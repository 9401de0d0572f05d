/*
 * All chromosome info entries, together with the value MaxChrByte.
 */
namespace AGATHA_ResultViews.WholeGenomeView.Lib.Data {
    public interface IChromosomeCollection {
        ChromosomeInfo[] AllChromosomes { get; }
        int MaxChrByte { get; }
    }
}
