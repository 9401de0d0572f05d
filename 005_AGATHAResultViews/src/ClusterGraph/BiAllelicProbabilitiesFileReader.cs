using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AGATHA_Library;
using AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// Reads the cluster models of a bi-allelic prior or posterior file (e.g.
    /// AxiomGT1.snp-posteriors.txt): '#' header lines, a column header naming the id column ("id"
    /// or "probeset_id") and the cluster columns BB, AB, AA (and OTV in OTV posteriors), then one
    /// line per probeset. Each cluster cell holds "meanX,varX,nObsMean,nObsVar,meanY,varY,covXY"
    /// in contrast/size units. The copy-number-1 (haploid) clusters of a probeset are on the line
    /// of "&lt;id&gt;:1", where BB and AA are the B and A clusters. Lines are found through an
    /// index of their byte offsets, built on first use when none is given. The stream belongs to
    /// this reader.
    /// </summary>
    public class BiAllelicProbabilitiesFileReader : IProbabilitiesFileReader
    {
        private const string HaploidSuffix = ":1";

        private readonly Stream _stream;
        private readonly ClusterModelType _modelType;
        private readonly Func<IProbabilitiesFileIndex> _getIndex;
        private IProbabilitiesFileIndex _index;
        private string[] _columns;

        public BiAllelicProbabilitiesFileReader(Stream stream, ClusterModelType modelType, Func<IProbabilitiesFileIndex> getIndex = null)
        {
            _stream = stream;
            _modelType = modelType;
            _getIndex = getIndex;
        }

        public bool HasOtv()
        {
            return Columns.Contains("OTV");
        }

        public List<ClusterModel> GetModelsBySnp(string snpId, Alleles alleles, ClusterType clusterType)
        {
            // The file's clusters are in the space of alleles A and B only.
            if (!IsAllelePairAB(alleles))
            {
                return new List<ClusterModel>();
            }

            switch (clusterType)
            {
                case ClusterType.Diploid:
                    return ReadModels(snpId, 2, new[] { "BB", "AB", "AA" });
                case ClusterType.Haploid:
                    return ReadModels(snpId + HaploidSuffix, 1, new[] { "BB", "AA" });
                case ClusterType.OTV:
                    return ReadModels(snpId, 2, new[] { "OTV" });
                default:
                    return new List<ClusterModel>();
            }
        }

        public List<ClusterModel> GetGenericModels(Alleles alleles, ClusterType clusterType)
        {
            return GetModelsBySnp("GENERIC", alleles, clusterType);
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        private static bool IsAllelePairAB(Alleles alleles)
        {
            return alleles == null ||
                   (alleles.X == "A" && alleles.Y == "B") || (alleles.X == "B" && alleles.Y == "A");
        }

        private string[] Columns
        {
            get
            {
                if (_columns == null)
                {
                    var header = _stream.GetLines().FirstOrDefault(line => !HeaderParser.IsHeader(line));
                    _columns = header?.Split('\t') ?? new string[0];
                }
                return _columns;
            }
        }

        private IProbabilitiesFileIndex Index
        {
            get
            {
                if (_index == null)
                {
                    _index = _getIndex?.Invoke() ?? new BiAllelicProbabilitiesFileIndex(PosteriorFileHelper.CacheAllSNPs(_stream, true));
                }
                return _index;
            }
        }

        private List<ClusterModel> ReadModels(string id, int copyNumber, string[] clusterColumns)
        {
            var models = new List<ClusterModel>();
            if (!Index.IndexContains(id))
            {
                return models;
            }

            var line = _stream.GetLines((int)Index.GetLocation(id)[0], 1).FirstOrDefault();
            if (line == null)
            {
                return models;
            }

            var values = line.Split('\t');
            foreach (var column in clusterColumns)
            {
                int columnIndex = Array.IndexOf(Columns, column);
                if (columnIndex < 0 || columnIndex >= values.Length)
                {
                    continue;
                }

                var genotype = copyNumber == 1 ? column.Substring(0, 1) : column;
                models.Add(ParseCluster(values[columnIndex], genotype, copyNumber, id));
            }

            return models;
        }

        private ClusterModel ParseCluster(string cell, string genotype, int copyNumber, string id)
        {
            var numbers = cell.Split(',').Select(v => float.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            if (numbers.Length < 7)
            {
                throw new InvalidDataException($"The cluster {genotype} of {id} has {numbers.Length} values instead of 7.");
            }

            var genoType = (ClusterGenoType)Enum.Parse(typeof(ClusterGenoType), genotype);
            return new ClusterModel(numbers[0], numbers[1], numbers[4], numbers[5], numbers[6], _modelType, genoType, genotype)
            {
                CopyNumber = copyNumber,
                SnpId = id,
                FileName = _stream is FileStream fs ? fs.Name : null
            };
        }
    }
}
