using DataAccess;
using DataAccess.Services;
using System;

namespace AGATHA_ResultViews.Table.Column
{
    /// <summary>
    /// Base class for view models representing columns with standard value types (such as string, int, float, double, bool, and long).
    /// Provides access to column values and implements the Column type as ColumnType.Normal.
    /// </summary>
    /// <typeparam name="T">The type of values stored and displayed in the column.</typeparam>
    public abstract class NormalColumnVM<T> : ColumnVM
    {
        /// <summary>
        /// The array is held by reference. Clones share it, so a change through one column shows in
        /// all of them.
        /// </summary>
        protected readonly T[] _columnValues;

        public NormalColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, T[] columnValues)
            : base(columnKey, columnName, GetSupportedColumnValueType(typeof(T)), dialogService, analysisResult)
        {
            _columnValues = columnValues;
        }

        /// <summary>
        /// Gets the type of the column, which is always ColumnType.Normal for this implementation.
        /// </summary>
        public override ColumnType ColumnType => ColumnType.Normal;
    }

    /// <summary>
    /// Represents a column view model for displaying and managing a column that contains string values.
    /// Provides functionality for retrieving, filtering, cloning, and type-specific operations for string-type table columns.
    /// </summary>
    public class StringNormalColumnVM : NormalColumnVM<string>
    {
        public StringNormalColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, string[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
        }

        /// <summary>
        /// Returns a string-based value retriever for this column.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{String}"/> that retrieves the column values as strings.
        /// </returns>
        public override IValueRetriever<string> GetStringValueRetriever() => new ColumnValueRetriever<string>(_columnValues);

        /// <summary>
        /// Creates a new instance of StringNormalColumnVM with the same column name, key, dialog service, analysis result, and column values as the current instance.
        /// </summary>
        /// <returns>A new StringNormalColumnVM instance representing a copy of this column.</returns>
        public override ColumnVM Clone()
        {
            return new StringNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    /// <summary>
    /// Represents a view model for a column that contains string values
    /// displayed and handled as hyperlinks in normal-type table columns.
    /// </summary>
    public class HyperlinkNormalVolumnVM : StringNormalColumnVM
    {
        public HyperlinkNormalVolumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, string[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
        }

        /// <summary>
        /// Gets the type of the column as ColumnType.Hyperlink, specializing this column to handle hyperlink content.
        /// </summary>
        public override ColumnType ColumnType => ColumnType.Hyperlink;

        /// <summary>
        /// Clone must be overridden here. Otherwise the inherited one would return a plain
        /// StringNormalColumnVM.
        /// </summary>
        public override ColumnVM Clone()
        {
            return new HyperlinkNormalVolumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    /// <summary>
    /// Represents a column in the table that contains integer values.
    /// </summary>
    public class IntNormalColumnVM : NormalColumnVM<int>
    {
        public IntNormalColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, int[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
        }

        /// <summary>
        /// Returns an integer-based value retriever for this column.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Int32}"/> that retrieves the column values as integers.
        /// </returns>
        public override IValueRetriever<int> GetIntValueRetriever() => new ColumnValueRetriever<int>(_columnValues);

        /// <summary>
        /// Returns a float-based value retriever for this column by converting integer values using <see cref="ColumnFloatConverter"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Single}"/> that retrieves the column values as floats.
        /// </returns>
        public override IValueRetriever<float> GetFloatValueRetriever() => new ColumnValueRetrieverWithConverter<float, int>(GetIntValueRetriever(), new ColumnFloatConverter());

        /// <summary>
        /// Returns a string-based value retriever for this column by converting integer values using <see cref="ColumnStringConverter"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{String}"/> that retrieves the column values as strings.
        /// </returns>
        public override IValueRetriever<string> GetStringValueRetriever() => new ColumnValueRetrieverWithConverter<string, int>(GetIntValueRetriever(), new ColumnStringConverter());

        /// <summary>
        /// Returns a long-based value retriever for this column by converting integer values using <see cref="ColumnLongConverter"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Int64}"/> that retrieves the column values as long integers.
        /// </returns>
        public override IValueRetriever<long> GetLongValueRetriever() => new ColumnValueRetrieverWithConverter<long, int>(GetIntValueRetriever(), new ColumnLongConverter());

        public override ColumnVM Clone()
        {
            return new IntNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    /// <summary>
    /// Represents a column in the table that contains float values.
    /// </summary>
    public class FloatNormalColumnVM : NormalColumnVM<float>
    {
        public FloatNormalColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, float[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
            // round the values to precision 5
            for (int i = 0; i < columnValues.Length; i++) columnValues[i] = Utils.RoundFloat(columnValues[i], 5);
        }

        /// <summary>
        /// Returns a float-based value retriever for this column.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Single}"/> that retrieves the column values as floats.
        /// </returns>
        public override IValueRetriever<float> GetFloatValueRetriever() => new ColumnValueRetriever<float>(_columnValues);

        /// <summary>
        /// Returns a string-based value retriever for this column by converting floats using <see cref="ColumnStringConverter"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{String}"/> that retrieves the column values as strings.
        /// </returns>
        public override IValueRetriever<string> GetStringValueRetriever() => new ColumnValueRetrieverWithConverter<string, float>(GetFloatValueRetriever(), new ColumnStringConverter());

        public override ColumnVM Clone()
        {
            return new FloatNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    /// <summary>
    /// Represents a column in the table that contains double values.
    /// </summary>
    public class DoubleNormalColumnVM : NormalColumnVM<double>
    {
        public DoubleNormalColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, double[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
            // round the values to precision 5
            for (int i = 0; i < columnValues.Length; i++) columnValues[i] = Utils.RoundDouble(columnValues[i], 5);
        }

        /// <summary>
        /// Returns a double-based value retriever for this column.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Double}"/> that retrieves the column values as doubles.
        /// </returns>
        public override IValueRetriever<double> GetDoubleValueRetriever() => new ColumnValueRetriever<double>(_columnValues);

        /// <summary>
        /// Returns a float-based value retriever for this column by converting doubles using <see cref="ColumnFloatConverter"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Single}"/> that retrieves the column values as floats.
        /// </returns>
        public override IValueRetriever<float> GetFloatValueRetriever() => new ColumnValueRetrieverWithConverter<float, double>(GetDoubleValueRetriever(), new ColumnFloatConverter());

        /// <summary>
        /// Returns a string-based value retriever for this column by converting doubles using <see cref="ColumnStringConverter"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{String}"/> that retrieves the column values as strings.
        /// </returns>
        public override IValueRetriever<string> GetStringValueRetriever() => new ColumnValueRetrieverWithConverter<string, double>(GetDoubleValueRetriever(), new ColumnStringConverter());

        public override ColumnVM Clone()
        {
            return new DoubleNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    /// <summary>
    /// Represents a column in the table that contains boolean values.
    /// </summary>
    public class BoolNormalColumnVM : NormalColumnVM<bool>
    {
        public BoolNormalColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, bool[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
        }

        /// <summary>
        /// Returns a bool-based value retriever for this column.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Boolean}"/> that retrieves the column values as booleans.
        /// </returns>
        public override IValueRetriever<bool> GetBoolValueRetriever() => new ColumnValueRetriever<bool>(_columnValues);

        /// <summary>
        /// Returns a string-based value retriever for this column by converting booleans using ColumnStringConverter.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{String}"/> that retrieves the column values as strings.
        /// </returns>
        public override IValueRetriever<string> GetStringValueRetriever() => new ColumnValueRetrieverWithConverter<string, bool>(GetBoolValueRetriever(), new ColumnStringConverter());

        public override ColumnVM Clone()
        {
            return new BoolNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    /// <summary>
    /// Represents a column in the table that contains long values.
    /// </summary>
    public class LongNormalColumnVM : NormalColumnVM<long>
    {
        public LongNormalColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, long[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
        }

        /// <summary>
        /// Returns a long-based value retriever for this column.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Int64}"/> that retrieves the column values as long integers.
        /// </returns>
        public override IValueRetriever<long> GetLongValueRetriever() => new ColumnValueRetriever<long>(_columnValues);

        /// <summary>
        /// Returns a string-based value retriever for this column by converting long values using <see cref="ColumnStringConverter"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{String}"/> that retrieves the column values as strings.
        /// </returns>
        public override IValueRetriever<string> GetStringValueRetriever() => new ColumnValueRetrieverWithConverter<string, long>(GetLongValueRetriever(), new ColumnStringConverter());

        /// <summary>
        /// Returns a float-based value retriever for this column by converting long values using <see cref="ColumnFloatConverter"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Single}"/> that retrieves the column values as floats.
        /// </returns>
        public override IValueRetriever<float> GetFloatValueRetriever() => new ColumnValueRetrieverWithConverter<float, long>(GetLongValueRetriever(), new ColumnFloatConverter());

        public override ColumnVM Clone()
        {
            return new LongNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    /// <summary>
    /// Represents a table column view model specialized for a nullable integer column,
    /// providing value retrieval with support for tracking which entries have values.
    /// </summary>
    /// <remarks>
    /// The <see cref="IntNullableColumnVM"/> extends the <see cref="IntNormalColumnVM"/> type,
    /// adding support for distinguishing between actual values and null entries.
    /// </remarks>
    public class IntNullableColumnVM : IntNormalColumnVM
    {
        /// <summary>
        /// This array is expected to run in parallel with the column values at the same length.
        /// Clone is overridden so copies keep this array.
        /// </summary>
        private readonly bool[] _hasValues;

        public IntNullableColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, int[] columnValues, bool[] hasValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
            _hasValues = hasValues;
        }

        /// <summary>
        /// Returns an integer-based value retriever for this column, handling nullable values.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Int32}"/> that retrieves the column values as integers, distinguishing between actual values and nulls.
        /// </returns>
        public override IValueRetriever<int> GetIntValueRetriever() => new NullableColumnValueRetriever<int>(_columnValues, _hasValues);

        public override ColumnVM Clone()
        {
            return new IntNullableColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues, _hasValues);
        }
    }

    /// <summary>
    /// Represents a column view model for nullable Boolean values.
    /// Provides a value retriever capable of handling nullable values within the column.
    /// </summary>
    public class BoolNullableColumnVM : BoolNormalColumnVM
    {
        /// <summary>
        /// This array runs in parallel with the values. Clone is overridden, so copies stay
        /// nullable BoolNullableColumnVM columns.
        /// </summary>
        private readonly bool[] _hasValues;

        public BoolNullableColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, bool[] columnValues, bool[] hasValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
            _hasValues = hasValues;
        }

        /// <summary>
        /// Returns a bool-based value retriever for this column, handling nullable values.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Boolean}"/> that retrieves the column values as booleans, distinguishing between actual values and nulls.
        /// </returns>
        public override IValueRetriever<bool> GetBoolValueRetriever() => new NullableColumnValueRetriever<bool>(_columnValues, _hasValues);

        public override ColumnVM Clone()
        {
            return new BoolNullableColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues, _hasValues);
        }
    }

    /// <summary>
    /// Represents a view model for a table column that contains nullable long values.
    /// Provides functionality for retrieving long values and handling null entries within the column.
    /// </summary>
    public class LongNullableColumnVM : LongNormalColumnVM
    {
        /// <summary>
        /// This array runs in parallel with the values. Clone is overridden so copies keep it and
        /// stay LongNullableColumnVM columns.
        /// </summary>
        private readonly bool[] _hasValues;

        public LongNullableColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, long[] columnValues, bool[] hasValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
            _hasValues = hasValues;
        }

        /// <summary>
        /// Returns a long-based value retriever for this column, handling nullable values.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Int64}"/> that retrieves the column values as long integers, distinguishing between actual values and nulls.
        /// </returns>
        public override IValueRetriever<long> GetLongValueRetriever() => new NullableColumnValueRetriever<long>(_columnValues, _hasValues);

        public override ColumnVM Clone()
        {
            return new LongNullableColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues, _hasValues);
        }
    }
}
