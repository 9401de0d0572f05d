/*
 * Summarises one named group of table rows for a box plot. The constructor reads a float from each
 * row through the retriever, keeps only values that were retrieved and are not NaN, sorts them,
 * and stores the extremes and seven percentiles. When no usable value remains, the bucket is
 * flagged Invalid and every numeric property keeps its default of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using DataAccess;
using AffxMath;

namespace AGATHA_ResultViews.BoxPlot
{
    public class BoxPlotBucket
    {
        public string Name { get; private set; }
        public float Min { get; private set; }
        public float Max { get; private set; }
        public float Percentile_2 { get; private set; }
        public float Percentile_5 { get; private set; }
        public float Percentile_25 { get; private set; }
        public float Percentile_50 { get; private set; }
        public float Percentile_75 { get; private set; }
        public float Percentile_95 { get; private set; }
        public float Percentile_98 { get; private set; }
        /// <summary>
        /// True only when no row gave a usable value, in which case all numeric properties are 0.
        /// </summary>
        public bool Invalid { get; private set; }

        public BoxPlotBucket(string name, IEnumerable<RowVM> collection, IValueRetriever<float> retriever)
        {
            Name = name;
            CalculatePercentiles(collection, retriever);
        }

        private void CalculatePercentiles(IEnumerable<RowVM> collection, IValueRetriever<float> retriever)
        {
            var rows = collection.ToArray();

            var values = new List<float>(rows.Length);

            foreach (var row in rows)
            {
                // A row is dropped when the retriever reports no value and also when it yields
                // NaN, so {3, NaN, 1} becomes {3, 1}.
                if (retriever.TryGetValue(row, out float value) && !float.IsNaN(value))
                {
                    values.Add(value);
                }
            }

            if (values.Count == 0)
            {
                Invalid = true;
                return;
            }

            // Sorting in ascending order lets Min and Max be read from the two ends: {3, 1}
            // becomes {1, 3}, giving Min 1 and Max 3. The percentile calls receive this sorted
            // list.
            values.Sort();

            Min = values[0];
            Max = values[values.Count - 1];

            // Unlike Min and Max, each percentile is passed through Utils.RoundFloat with 3 as its
            // second argument.
            Percentile_2 = Utils.RoundFloat(Standard.Percentile(values, 0.02f), 3);
            Percentile_5 = Utils.RoundFloat(Standard.Percentile(values, 0.05f), 3);
            Percentile_25 = Utils.RoundFloat(Standard.Percentile(values, 0.25f), 3);
            Percentile_50 = Utils.RoundFloat(Standard.Percentile(values, 0.50f), 3);
            Percentile_75 = Utils.RoundFloat(Standard.Percentile(values, 0.75f), 3);
            Percentile_95 = Utils.RoundFloat(Standard.Percentile(values, 0.95f), 3);
            Percentile_98 = Utils.RoundFloat(Standard.Percentile(values, 0.98f), 3);
        }
    }
}
