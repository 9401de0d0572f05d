using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_Resources;
using AGATHA_ResultViews.Table.Column;
using DataAccess.Services;

namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    /// <summary>
    /// The "Map Pedigree Fields" dialog: for each PLINK pedigree field, the sample attribute column
    /// that holds it. A choice is remembered in the map given by the export (field name to column
    /// name), and a field not chosen before starts at the attribute column of the same name, if
    /// any.
    /// </summary>
    public class PedigreeWrapperVM : BaseVM
    {
        private readonly IDictionary<string, string> _pedigreeMap;

        public PedigreeWrapperVM(IDialogService dialogService, ColumnVM sampleFilenameColumn, IList<ColumnVM> pedigreeColumns, IDictionary<string, string> pedigreeMap)
        {
            _pedigreeMap = pedigreeMap ?? new Dictionary<string, string>();
            SampleFilenameColumn = sampleFilenameColumn?.ColumnName;
            ColumnNames = new List<string> { string.Empty }.Concat(pedigreeColumns.Select(c => c.ColumnName)).ToList();
        }

        public string SampleFilenameColumn { get; }

        /// <summary>
        /// The attribute columns to choose from, after an empty choice for "not mapped".
        /// </summary>
        public IReadOnlyList<string> ColumnNames { get; }

        public string FamilyID
        {
            get { return Get("Family_ID", "Family ID"); }
            set { Set("Family_ID", value, nameof(FamilyID)); }
        }

        public string IndividualID
        {
            get { return Get("Individual_ID", "Individual ID"); }
            set { Set("Individual_ID", value, nameof(IndividualID)); }
        }

        public string PaternalID
        {
            get { return Get("Father_ID", "Paternal ID"); }
            set { Set("Father_ID", value, nameof(PaternalID)); }
        }

        public string MaternalID
        {
            get { return Get("Mother_ID", "Maternal ID"); }
            set { Set("Mother_ID", value, nameof(MaternalID)); }
        }

        public string Sex
        {
            get { return Get("Sex", "Gender"); }
            set { Set("Sex", value, nameof(Sex)); }
        }

        public string AffectionStatus
        {
            get { return Get("Affection Status", "Phenotype"); }
            set { Set("Affection Status", value, nameof(AffectionStatus)); }
        }

        private string Get(string field, string otherName)
        {
            string column;
            if (_pedigreeMap.TryGetValue(field, out column) && ColumnNames.Contains(column))
                return column;
            return ColumnNames.FirstOrDefault(name => Matches(name, field) || Matches(name, otherName)) ?? string.Empty;
        }

        private static bool Matches(string columnName, string field)
        {
            string normalized = field.Replace('_', ' ');
            return columnName.Equals(field, StringComparison.OrdinalIgnoreCase) || columnName.Equals(normalized, StringComparison.OrdinalIgnoreCase);
        }

        private void Set(string field, string column, string propertyName)
        {
            _pedigreeMap[field] = column ?? string.Empty;
            OnPropertyChanged(propertyName);
        }
    }
}
