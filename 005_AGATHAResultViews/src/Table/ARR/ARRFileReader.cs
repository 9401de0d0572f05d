using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Table.Column;
using Zensaro.Calvin.ArraySetIO;

namespace AGATHA_ResultViews.Table.ARR
{
    /// <summary>
    /// Collects the user attributes of the wanted arrays from one or more array set files into one
    /// column per attribute name.
    /// </summary>
    internal class ARRFileReader
    {
        private readonly HashSet<string> _arrayIDs;
        private readonly HashSet<string> _filesRead = new HashSet<string>();
        private readonly Dictionary<string, UserAttributeColumn> _columns = new Dictionary<string, UserAttributeColumn>();
        
        /// <summary>
        /// Grows across files, so after all reads it tells which of the requested arrays were found
        /// anywhere.
        /// </summary>
        public readonly HashSet<string> ArrayIDsFound = new HashSet<string>();

        public ARRFileReader(HashSet<string> arrayIDs)
        {
            _arrayIDs = arrayIDs;
        }

        public UserAttributeColumn[] GetColumns()
        {
            // Columns come out in the order their attribute name was first seen across all files.
            return _columns.Values.OrderBy(c => c.ColumnIndex).ToArray();
        }

        public void ReadArrFile(string filePath)
        {
            try
            {
                // File paths are compared ignoring case, so the same file under another casing is
                // read only once.
                filePath = filePath.ToLower();
				if (_filesRead.Contains(filePath))
					return;

				// The path is marked as read before parsing, so a file that fails to parse is
				// never retried.
				_filesRead.Add(filePath);

                ArraySetData arrayData = new ArraySetData();
                ArraySetParser.Parse(filePath, arrayData);
                
				//read the physical array IDs
                var arrayIDs = new List<string>(arrayData.PhysicalArrayCount);
				foreach (var physicalArray in arrayData.PhysArrayIterator)
				{
					// GUIDs are compared in lower case; the requested ID set must hold lower-case
					// IDs to match.
					var id = physicalArray.GUID.ToLower();
					if (_arrayIDs.Contains(id))
					{
						arrayIDs.Add(id);
						ArrayIDsFound.Add(id); //these arrays are only needed once
					}
				}

				//read the atttributes
				foreach (var attr in arrayData.UserAttrIterator)
				{
					var values = new List<string>(attr.UserAttrValueCount);
					foreach (var val in attr.UserAttrValueIterator)
					{
						// Blank values are dropped, so an attribute with only blank values creates
						// no column.
						if (!string.IsNullOrWhiteSpace(val))
							values.Add(val);
					}

					//sometimes we get more than 1 value - i am not sure what that would mean, but in this case
					//I just join the values with a ;
					string value = null;
					if (values.Count == 1)
					{
						value = values[0];
					}
					else if (values.Count > 1)
					{
						// For example, the values "A", "", "B" become "A; B".
						value = String.Join("; ", values);
					}

					//we found a value for this attribute
					if (value != null)
					{
						var column = GetColumn(attr.Name);
						// A missing type is recorded as an empty string so the set never holds
						// null.
						column.Types.Add(attr.Type == null ? String.Empty : attr.Type.ToLower());

						//we store the attribute values per arrayID in the userattributecolumn
						//we just make it for every arrayID that we know to avoid null checks
						foreach (var id in arrayIDs)
							column.Values[id] = value;
					}
				}
			}
            catch
            {
            }
        }

		/// <summary>
		/// Keys are lower-cased so "Plate" and "plate" share a column; the casing seen first
		/// becomes the displayed name.
		/// </summary>
		private UserAttributeColumn GetColumn(string attributeName)
		{
			UserAttributeColumn column;

			//little "hack" to ignore case for attribute names
			if (!_columns.TryGetValue(attributeName.ToLower(), out column))
			{
				//we did not see this attribute before so let's create a column for it
				column = new UserAttributeColumn(attributeName, _columns.Count);
				_columns[attributeName.ToLower()] = column;
			}

			return column;
		}
    }
}
