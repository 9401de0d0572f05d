/*
 * Runs a set of sample attribute criteria over a base table and an imported attributes table.
 * Initialize must be called before CheckAllCriterias. It reads the base table first and the
 * attributes table second, skipping a null reader, and gives each row only to criteria whose
 * reader initialization returned true. The order matters because each criterion keeps a single
 * column index, which ends up describing the attributes table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataAccess.Interfaces;

namespace AGATHA_Library.SampleAttributes
{
    public class SampleAttributesHelper
    {
        private readonly ITableReader _importingAttributesTableReader;
        private readonly ITableReader _baseTableReader;
        private readonly IList<ISampleAttributeCriteria> _criterias;

        public SampleAttributesHelper(ITableReader baseTableReader, ITableReader importingAttributesTableReader,
            IList<ISampleAttributeCriteria> criterias)
        {
            _baseTableReader = baseTableReader;
            _importingAttributesTableReader = importingAttributesTableReader;
            _criterias = criterias;
        }

        public void Initialize()
        {
            if (_baseTableReader != null)
            {
                //Initializes references to tables each criteria needs for check                
                var readyCriterias = _criterias.Where(c => c.InitializeBaseTableReader(_baseTableReader)).ToList();
                while (_baseTableReader.MoveNext())
                {
                    readyCriterias.ForEach(c =>
                        c.PreapareBaseTableRow(_baseTableReader.Current));
                }
            }

            if (_importingAttributesTableReader != null)
            {
                //Initializes references to tables each criteria needs for check                
                var readyCriterias =
                    _criterias.Where(c => c.InitializeAttributesReader(_importingAttributesTableReader)).ToList();
                while (_importingAttributesTableReader.MoveNext())
                {
                    readyCriterias.ForEach(c =>
                        c.PreapareAttributesRow(_importingAttributesTableReader.Current));
                }
            }
        }

        public bool CheckAllCriterias(out string errorMessage)
        {
            var check = true;
            var sb = new StringBuilder();
            foreach (var criteria in _criterias)
            {
                // Check is evaluated before the && so every criterion runs and stores its result
                // even after an earlier one failed.
                check = criteria.Check() && check;
                if (criteria.CheckResult) continue;
                sb.AppendLine(criteria.ErrorMessage);
            }

            // Messages of failed criteria are joined one per line; the message is empty when all
            // criteria pass.
            errorMessage = check ? string.Empty : sb.ToString();

            return check;
        }
    }
}
