/*
 * Holds the element and attribute names of the Array Set and Template XML format as string
 * constants. ArraySetParser derives from this class so it can name them unqualified in its switch
 * and if tests. The protected constructor allows that derivation while keeping the class itself
 * from being created.
 */
using System;

namespace Zensaro.Calvin.ArraySetIO
{
	/// <summary>
	/// Constants for the Array Set File elements and attributes.
	/// </summary>
	public class ArraySetIO
	{
        // Hard coded strings for the Array Set File tags
        // and schema type file.
        public const string ARRAY_SET_FILE_DTD = "ArraySetAndTemplateFile.dtd";

        // Hardcoded strings for the Array Set File elements.
        public const string ARRAY_SET_FILE_ELEM  = "ArraySetFile";
        public const string TEMPLATE_FILE_ELEM     = "TemplateFile";
        /// <summary>
        /// The parser does not test for this wrapper; it finds PhysicalArray elements at any depth
        /// under the root.
        /// </summary>
        public const string PHYSICAL_ARRAYS_ELEM   = "PhysicalArrays"; 
        public const string PHYSICAL_ARRAY_ELEM    = "PhysicalArray";
        public const string USER_ATTRS_ELEM        = "UserAttributes";
        public const string USER_ATTR_VALUE_ELEM   = "UserAttributeValue";
        public const string USER_ATTR_ELEM         = "UserAttribute";
        /// <summary>
        /// The first XML attribute of this element becomes the name, and its text becomes the
        /// value.
        /// </summary>
        public const string ARRAY_ATTR_ELEM         = "ArrayAttribute";
        public const string CONTROL_ELEM           = "Control";

        /// <summary>
        /// Accepted but not stored on the roots and on PhysicalArray; on UserAttribute it sets the
        /// attribute's Type.
        /// </summary>
        public const string TYPE_ATTR       = "Type";
        public const string NAME_ATTR       = "Name";
        public const string VERSION_ATTR    = "Version";
        public const string GUID_ATTR 		= "GUID"; 
        public const string ORIG_PROJ_NAME_ATTR    = "OriginalProjectName";
        public const string CREATE_DATE_TIME_ATTR  = "CreatedDateTime";
        public const string CREATED_BY_ATTR        = "CreatedBy";
        public const string CREATED_STEP_ATTR      = "CreatedStep";
        public const string ARRAY_NAME_ATTR		   = "ArrayName";
        public const string AFFY_BARCODE_ATTR	   = "AffyBarcode";
        public const string MEDIA_TYPE_ATTR      = "MediaType";
        public const string MEDIA_ROW_ATTR		   = "MediaRow";
        public const string MEDIA_COL_ATTR		   = "MediaCol";
        public const string MEDIA_FILENAME_ATTR  = "MediaFileName";
        public const string MEDIA_FILE_GUID_ATTR = "MediaFileGUID";
        public const string LIB_PKG_ATTR         = "LibraryPackageName";
        public const string MASTER_FILENAME_ATTR  = "MasterFileName";
        public const string MASTER_FILE_GUID_ATTR = "MasterFileGUID";
        public const string PAT_ASSIGN_ATTR      = "PATAssignmentMethod";
        /// <summary>
        /// Same text as CREATE_DATE_TIME_ATTR; the parser uses that one for root elements and this
        /// one for PhysicalArray.
        /// </summary>
        public const string CREATED_DATE_TIME_ATTR = "CreatedDateTime";       
        public const string COMMENT_ATTR           = "Comment";
        public const string REQUIRED_ATTR        = "Required";
        public const string DEFAULT_VALUE_ATTR   = "DefaultValue";
        public const string NAMESPACE_ATTR       = "Namespace";
        /// <summary>
        /// The parser takes a Control element's first attribute whatever its name, so this name is
        /// not matched there.
        /// </summary>
        public const string VALUE_ATTR           = "Value";

        /// <summary>
        /// Creating this because the default constructor needs 
        /// to be protected to prevent instantiation.
        /// </summary>
        protected ArraySetIO()
        {
        }

	}
}
