using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using CalvinUtils;

namespace Zensaro.Calvin.ArraySetIO
{
	/// <summary>
	/// Class that describes the PhysicalArray section.
	/// </summary>
	public class PhysicalArray
	{
		#region Constants

		// Element Ident
		public const string PHYSICAL_ARRAY_GUID			= "GUID";

		// Enum Types
		public const string TYPE						= "zensaro-calvin-array";
		/// <summary>
		/// Despite its group heading, this name matches the DalrizoBarcode value accepted by
		/// PATAssignmentMethod.
		/// </summary>
		public const string DALRIZO_BARCODE				= "DalrizoBarcode";

		// Attribute Ident
		public const string ARRAY_NAME					= "ArrayName";
		/// <summary>
		/// These names are the element attribute keys for this array and need to match what readers
		/// of the file expect.
		/// </summary>
		public const string MEDIA_TYPE					= "MediaType";
		public const string MEDIA_ROW					= "MediaRow";
		public const string MEDIA_COL					= "MediaCol";
		public const string CREATED_BY					= "CreatedBy";
		public const string CREATED_STEP				= "CreatedStep";
		public const string MEDIA_FILE_NAME				= "MediaFileName";
		public const string MEDIA_FILE_GUID				= "MediaFileGUID";
		public const string MASTER_FILE_NAME			= "MasterFileName";
		/// <summary>
		/// This constant is spelled MasterFileGuid, unlike MediaFileGUID, and each key is matched
		/// as written.
		/// </summary>
		public const string MASTER_FILE_GUID			= "MasterFileGuid";
		public const string LIB_PKG_NAME				= "LibPackageName";

		// Attribute value
		public const string SCAN_ATTRIBUTE				= "SCAN";
		/// <summary>
		/// Value names that may be used as ArrayAttribute names. The ScanAttribute helper looks up
		/// SCAN.
		/// </summary>
		public const string WFX_FILE_ATTRIBUTE			= "WFX_FILE";

		#endregion

		#region Private Members

		// Required
		private string						_guid;
		/// <summary>
		/// Required by the format, but the setter accepts empty, and the writer does not check it.
		/// </summary>
		private string						_arrayName;

		// Optional
		private string						_dalrizoBarcode;

		// Defaulted
		private string						_mediaType;
		/// <summary>
		/// -1 means no position has been assigned. The writer leaves the attribute out at that
		/// value.
		/// </summary>
		private int							_mediaRow;
		private int							_mediaCol;
		private string						_mediaFileName;
		private string						_mediaFileGUID;
		private string						_libraryPackageName;
		private string						_masterFileName;
		private string						_masterFileGUID;
		private string						_patAssignmentMethod;
		private string						_createdDateTime;
		private string						_createdBy;
		private string						_createdStep;

		// User supplied
		private string						_comment;

		/// <summary>
		/// Never null after construction. Clear empties the list instead of replacing it, so the
		/// list stays the same object.
		/// </summary>
		private List<ArrayAttribute>		_arrayAttributes;

		#endregion

		#region Public Properties

		/// <summary>
		/// Return the type of element this is.
		/// </summary>
		public string Type
		{
			get { return PhysicalArray.TYPE; }
		}

		/// <summary>
		/// Get/Set the GUID to use in making the calvin file.
		/// </summary>
		public string GUID
		{
			get { return this._guid; }
			set { this._guid = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// Get/Set the name of the physical array.
		/// </summary>
		public string ArrayName
		{
			get { return this._arrayName; }
			set 
			{
				string s = IOUtils.GetVal(value);
				string problem;
				// Empty or whitespace names skip the path check, so clearing a name never throws.
				// Any other name must pass PathValidator, or an exception is thrown and the old
				// name is kept.
				if (!String.IsNullOrWhiteSpace(s) && !PathValidator.ValidatePath(s, out problem))
				{ throw new Exception("Array Name error: " + problem);}

				this._arrayName = s;
			}
		}

		/// <summary>
		/// Get/Set the barcode assigned to the physical array.
		/// </summary>
		public string DalrizoBarcode
		{
			get { return this._dalrizoBarcode; }
			set { this._dalrizoBarcode = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// Get/Set the media type.
		/// </summary>
		public string MediaType
		{
			get { return this._mediaType; }
			set 
			{
				// Only Cartridge or PlateOrStrip are accepted. Any other value, including null, is
				// silently ignored and the previous value stays in place.
				switch (value)
				{
					case "Cartridge":
						this._mediaType = value;
						break;
					case "PlateOrStrip":
						this._mediaType = value;
						break;
				}
			}
		}

		/// <summary>
		/// Get/Set the Media Row.
		/// </summary>
		[XmlAttribute]
		public int MediaRow
		{
			get { return this._mediaRow; }
			set { this._mediaRow = value; }
		}

		/// <summary>
		/// Get/Set the Media Col
		/// </summary>
		[XmlAttribute]
		public int MediaCol
		{
			get { return this._mediaCol; }
			set { this._mediaCol = value; }
		}

		/// <summary>
		/// Get/Set the Media File Name
		/// </summary>
		public string MediaFileName
		{
			get { return this._mediaFileName; }
			set { this._mediaFileName = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// Get/Set the Media File GUID
		/// </summary>
		public string MediaFileGUID
		{
			get { return this._mediaFileGUID; }
			set { this._mediaFileGUID = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// Get/Set the library Package name
		/// </summary>
		public string LibraryPackageName
		{
			get { return this._libraryPackageName; }
			set { this._libraryPackageName = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// Get/Set the Master file name.
		/// </summary>
		public string MasterFileName
		{
			get { return this._masterFileName; }
			set { this._masterFileName = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// Get/Set the master file GUID.
		/// </summary>
		public string MasterFileGUID
		{
			get { return this._masterFileGUID; }
			set { this._masterFileGUID = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// Get/Set the PAT Assignment Method
		/// </summary>
		public string PATAssignmentMethod
		{
			get { return this._patAssignmentMethod; }
			set 
			{ 
				// Values outside the four listed are silently ignored, so the method keeps its
				// last valid value, None by default.
				switch(value)
				{
					case "DalrizoBarcode":
						this._patAssignmentMethod = value;
						break;
					case "UserSelected":
						this._patAssignmentMethod = value;
						break;
					case "Other":
						this._patAssignmentMethod = value;
						break;
					case "None":
						this._patAssignmentMethod = value;
						break;
				}
			}
		}

		/// <summary>
		/// Get/Set the Created Date and time.
		/// </summary>
		public string CreatedDateTime
		{
			get { return this._createdDateTime; }
			set { this._createdDateTime = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// Get/Set the created by attribute.
		/// </summary>
		public string CreatedBy
		{
			get { return this._createdBy; }
			set { this._createdBy = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// Get/Set the created step attribute.
		/// </summary>
		public string CreatedStep
		{
			get { return this._createdStep; }
			set 
			{
				// Unknown step names are dropped without an error, and the current step stays
				// unchanged.
				switch (value)
				{
					case "None":
						this._createdStep = value; 
						break;
					case "ArrayRegistration":
						this._createdStep = value; 
						break;
					case "Scanning":
						this._createdStep = value; 
						break;
					case "Gridding":
						this._createdStep = value; 
						break;
					case "CELAnalysis":
						this._createdStep = value; 
						break;
					case "From":
						this._createdStep = value; 
						break;
					case "JobOrderServer":
						this._createdStep = value; 
						break;
					case "FileIndexer":
						this._createdStep = value; 
						break;
					case "Other":
						this._createdStep = value; 
						break;
				}
			}
		}

		/// <summary>
		/// Get/Set the comment attribute.
		/// </summary>
		public string Comment
		{
			get { return this._comment; }
			set { this._comment = IOUtils.GetVal(value); }
		}

		/// <summary>
		/// A collection of <c>ArrayAttribute</c>s.
		/// </summary>
		public IEnumerable<ArrayAttribute> ArrayAttrIterator
		{
			get
			{
				// This is deferred, so adding or removing attributes while enumerating throws from
				// List's version check.
				foreach (ArrayAttribute attr in _arrayAttributes)
				{
					yield return attr;
				}
			}
		}

		/// <summary>
		/// Get the number of <c>ArrayAttributes</c> in the physical array.
		/// </summary>
		public int ArrayAttributeCount
		{
			get { return this._arrayAttributes.Count; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Get the <c>ArrayAttribute</c> at the associated index.
		/// </summary>
		/// <param name="index">The index of the collection for the <c>ArrayAttribute</c></param>
		/// <returns></returns>
		public ArrayAttribute GetArrayAttribute(int index)
		{
			return this._arrayAttributes[index];
		}

		/// <summary>
		/// Find the first <c>ArrayAttribute</c> with the given name.
		/// </summary>
		/// <param name="attrName">The name to search for.</param>
		/// <param name="caseSensitive">Is the search case sensitive</param>
		/// <returns>The first <c>ArrayAttribute</c> found or <c>null</c>.</returns>
		public ArrayAttribute GetFirstArrayAttributeNamed(string attrName, bool caseSensitive)
		{
			foreach (ArrayAttribute attr in this.ArrayAttrIterator)
			{
				// With caseSensitive false, the match uses the current culture, so results can
				// vary with the machine's locale.
				if ((caseSensitive && attr.Name == attrName) ||
					(!caseSensitive && attr.Name.Equals(attrName, StringComparison.CurrentCultureIgnoreCase)))
					return attr;
			}
			return null;
		}

		/// <summary>
		/// Find the first <c>ArrayAttribute</c> with the given name and value.
		/// </summary>
		/// <param name="attrName">The name to search for.</param>
		/// <param name="attrValue">The value to search for.</param>
		/// <param name="caseSensitive">Is the search case sensitive</param>
		/// <returns>The first <c>ArrayAttribute</c> found or <c>null</c>.</returns>
		public ArrayAttribute GetFirstArrayAttrWithNameAndValue(string attrName, string attrValue, bool caseSensitive)
		{
			foreach (ArrayAttribute attr in this.ArrayAttrIterator)
			{
				if ((caseSensitive && attr.Name == attrName && attr.Value == attrValue) ||
					(!caseSensitive && attr.Name.Equals(attrName, StringComparison.CurrentCultureIgnoreCase) && attr.Value.Equals(attrValue,StringComparison.CurrentCultureIgnoreCase)))
					return attr;
			}
			return null;
		}

		/// <summary>
		/// Add an array attribute.
		/// </summary>
		/// <param name="attr">The <c>ArrayAttribute</c> to add.</param>
		public void AddArrayAttribute(ArrayAttribute attr)
		{
			// Attributes with a null or empty name are silently not added. The attribute itself
			// must not be null, or reading its Name throws.
			if (!string.IsNullOrEmpty(attr.Name))
				this._arrayAttributes.Add(attr);
		}

		/// <summary>
		/// Remove an array attribute.
		/// </summary>
		/// <param name="attr">The <c>ArrayAttribute</c> to remove.</param>
		public void RemoveArrayAttribute(ArrayAttribute attr)
		{
			this._arrayAttributes.Remove(attr);
		}

		#endregion

		#region Public Helper methods

		/// <summary>
		/// Get/Set the scan attribute.
		/// </summary>
		public bool ScanAttribute
		{
			get 
			{
				foreach (ArrayAttribute attr in this.ArrayAttrIterator)
				{
					// The name match is exact and case-sensitive. Convert.ToBoolean accepts True
					// and False in any case, throws FormatException on any other text, and returns
					// false for null.
					if (attr.Name == PhysicalArray.SCAN_ATTRIBUTE)
						return Convert.ToBoolean(attr.Value); 
				}
				return false;
			}
			set
			{
				foreach (ArrayAttribute attr in this.ArrayAttrIterator)
				{
					if (attr.Name == PhysicalArray.SCAN_ATTRIBUTE)
					{
						// Updates only the first SCAN attribute, so a duplicate added later keeps
						// its own value.
						attr.Value = value.ToString();
						return;
					}
				}
				// If there is no SCAN attribute yet, one is added, which sets a value such as
				// True.
				this.AddArrayAttribute(new ArrayAttribute(PhysicalArray.SCAN_ATTRIBUTE, value.ToString()));
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor for the Physical class.
		/// </summary>
		public PhysicalArray()
		{
			this._guid				= string.Empty;
			this._arrayName			= string.Empty;
			this._dalrizoBarcode		= string.Empty;
			this._mediaType			= "Cartridge";
			this._mediaRow			= -1;
			this._mediaCol			= -1;
			this._mediaFileName		= string.Empty;
			this._mediaFileGUID		= string.Empty;
			this._libraryPackageName = string.Empty;
			this._masterFileName	= string.Empty;
			// The all-zero GUID serves as the default for the master file.
			this._masterFileGUID	= System.Guid.Empty.ToString();
			this._patAssignmentMethod	= "None";

			// DateTime.MinValue formatted with the current culture's short date pattern, so the
			// exact text depends on the locale.
			this._createdDateTime	= DateTime.MinValue.ToShortDateString();
			this._createdBy			= string.Empty;
			this._createdStep		= "None";

			this._comment			= string.Empty;
			this._arrayAttributes	= new List<ArrayAttribute>();
		}

		#endregion

		#region helper

		/// <summary>
		/// Clear the object.
		/// </summary>
		public void Clear()
		{
			// This resets through the setters, so the validation and GetVal rules apply to the
			// defaults as well. The switch setters accept Cartridge and None, which keeps the
			// defaults the same as the constructor's.
			this.GUID = string.Empty;
			this.ArrayName = string.Empty;
			this.DalrizoBarcode = string.Empty;
			this.MediaType = "Cartridge";
			this.MediaRow = -1;
			this.MediaCol = -1;
			this.MediaFileName = string.Empty;
			this.MediaFileGUID = string.Empty;
			this.LibraryPackageName = string.Empty;
			this.MasterFileName = string.Empty;
			this.MasterFileGUID = System.Guid.Empty.ToString();
			this.PATAssignmentMethod = "None";

			this.CreatedDateTime = DateTime.MinValue.ToShortDateString();
			this.CreatedBy = string.Empty;
			this.CreatedStep = "None";

			this.Comment = string.Empty;
			// The list is emptied in place, so any enumeration of ArrayAttrIterator still in
			// progress will throw on its next step.
			this._arrayAttributes.Clear();
		}

		#endregion
	}
}
