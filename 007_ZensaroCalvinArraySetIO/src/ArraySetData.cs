using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CalvinUtils;
using IOUtils = CalvinUtils.IOUtils;

namespace Zensaro.Calvin.ArraySetIO
{
    /// <summary>
    /// Encapsulates physical array attributes.
    /// For example, AffyBarcode, MediaType, MediaRow, MediaCol, MediaFileName
    /// </summary>
    public class ArrayAttribute
    {
        // Member vars.
        private string name;
        /// <summary>
        /// Backs Value. Unlike Name, Value carries no [XmlAttribute], so XmlSerializer writes it as
        /// a child element rather than as an attribute.
        /// </summary>
        private string val;


        /// <summary>
        /// Default constructor for a Array Attribute.
        /// </summary>
        public ArrayAttribute() : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializing constructor for a Array Attribute.
        /// </summary>
        /// <param name="name">Name of Array Attribute.</param>
        /// <param name="value">Value of Array Attribute.</param>
        public ArrayAttribute(string name, string value)
        {
            // Both fields are set through the properties so that constructed values pass through
            // IOUtils.GetVal, the same as later assignments.
            Name = name;
            Value = value;
        }
        
        /// <summary>
        /// Gets and sets the name of the Array Attribute.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = IOUtils.GetVal(value);
            }
        }

        /// <summary>
        /// Gets and sets the value of the Array Attribute.
        /// </summary>
        public string Value
        {
            get
            {
                return val;
            }
            set
            {
                val = IOUtils.GetVal(value);
            }
        }

        
        /// <summary>
        /// Clears the data for a Array Attribute.
        /// </summary>
        public void Clear()
        {
            // Goes through the setters, so the cleared values are stored the same way as any other
            // assignment.
            Name = string.Empty;
            Value = string.Empty;
        }


    } // end of class ArrayAttribute


    /// <summary>
    /// Encapsulates array set and array template file data
    /// as well as methods for manipulating that data.
    /// </summary>
    public class ArraySetData : IXmlSerializable
    {
        // ArraySetData constants.
        // Type of file.
        public const string ARRAY_SET_TYPE = "zensaro-calvin-arraysetfile";
        /// <summary>
        /// Type returns this string when IsArraySetData is false, and ARRAY_SET_TYPE otherwise.
        /// </summary>
        public const string TEMPLATE_TYPE  = "zensaro-calvin-template";
        // ArraySetFile version
        public const string VERSION        = "1.0";


        // ArraySetData member vars.
        // Where ArraySetData was read from.
        private string      filePath        = string.Empty;
        // TRUE if it is an Array Set Data type.
        // FALSE if it is an Array Template type.
        private bool        isArraySetData  = true;
        // GUID for Template or Array Set File.
        private string guid                 = string.Empty;
        // Original Project name.
        private string      originalProjectName = string.Empty;
        // Date/Time the record was created.
        private string      createdDateTime     = string.Empty;
        // Username that the record was created by.
        private string      createdBy           = string.Empty;
        // Workflow step that the record was created by.
        private string      createdStep         = string.Empty;
        // Vector to hold Physical Array data.
        private List<PhysicalArray> physicalArrays = new List<PhysicalArray>();
        // Vector to hold User Attribute data.
        private List<UserAttribute> userAttributes = new List<UserAttribute>();

        /// <summary>
        /// Default constructor for the ArraySetData object.
        /// </summary>
        public ArraySetData()
        {
        }

        /// <summary>
        /// Gets or sets where ArraySetData was read from.
        /// </summary>
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = IOUtils.GetVal(value);
            }
        }

        /// <summary>
        /// Gets or sets Date/Time the record was created.
        /// </summary>
        public string CreatedDateTime
        {
            get
            {
                return createdDateTime;
            }
            set
            {
                createdDateTime = IOUtils.GetVal(value);
            }
        }

        /// <summary>
        /// Gets or sets Username that the record was created by.
        /// </summary>
        public string CreatedBy
        {
            get
            {
                return createdBy;
            }
            set
            {
                createdBy = IOUtils.GetVal(value);
            }
        }

        /// <summary>
        /// Gets or sets Workflow step that the record was created by.
        /// </summary>
        public string CreatedStep
        {
            get
            {
                return createdStep;
            }
            set
            {
                createdStep = IOUtils.GetVal(value);               
                // Only these step names are accepted. The empty string is in the list, so Clear
                // and a newly built object never throw here.
                if (createdStep != string.Empty &&
                    createdStep != "None" &&
                    createdStep != "ArrayRegistration" &&
                    createdStep != "Scanning" &&
                    createdStep != "Gridding" &&
                    createdStep != "CELAnalysis" &&
                    createdStep != "From" &&
                    createdStep != "JobOrderServer" &&
                    createdStep != "FileIndexer" &&
                    createdStep != "Other")
                {
                    // The value is copied before the field is reset, because the message needs it.
                    // The field is emptied before throwing, so a rejected step is never left
                    // stored. An unknown CreatedStep in a file aborts the parse.
                    string unrecognizedStep = createdStep;
                    createdStep = string.Empty;
                    throw new Exception("Unrecognized CreatedStep = " + unrecognizedStep);
                }
            }
        }

        /// <summary>
        /// Gets and sets the Original Project Name.
        /// </summary>
        public string OriginalProjectName
        {
            get
            {
                return originalProjectName;
            }
            set
            {
                originalProjectName = IOUtils.GetVal(value);
            }
        }

        /// <summary>
        /// Gets "zensaro-calvin-arraysetfile" or
        /// "zensaro-calvin-template" type of string.
        /// </summary>
        public string Type
        {
            get
            {

                // The file type follows the flag alone. The parser sets the flag from the root
                // element name before it reads any attributes.
                if (IsArraySetData)
                {
                    return ARRAY_SET_TYPE;
                }
                else
                {
                    return TEMPLATE_TYPE;
                }

            }
        }

        /// <summary>
        /// Gets Array Set file version.
        /// </summary>
        public string Version
        {
            get
            {
                return VERSION;
            }
        }

        /// <summary>
        /// Gets and sets GUID for Template or Array Set File.
        /// </summary>
        public string GUID
        {
            get
            {
                return guid;
            }
            set
            {
                guid = IOUtils.GetVal(value);
            }
        }

        /// <summary>
        /// Gets and sets a flag indicating whether this is an
        /// ArraySetData type or an ArrayTemplateData type.
        /// </summary>
        public bool IsArraySetData
        {
	        get
	        {
		        return isArraySetData;
	        }
	        set
	        {
                isArraySetData = value;
            }
        }

        /// <summary>
        /// Gets the User Attribute iterator of the ArraySetData.
        /// </summary>
        public IEnumerable<UserAttribute> UserAttrIterator
        {
            // Yields straight from the live list. Adding or removing user attributes while
            // enumerating makes the next MoveNext throw InvalidOperationException.
            get
            {
                foreach (UserAttribute ua in userAttributes)
                {
                    yield return ua;
                }
            }
        }

        /// <summary>
        /// Gets the Physical Array iterator for the ArraySetData.
        /// </summary>
        public IEnumerable<PhysicalArray> PhysArrayIterator
        {
            // Also yields from the live list, so the same rule applies: the physical array list
            // must not change during enumeration.
            get
            {
                foreach (PhysicalArray pa in physicalArrays)
                {
                    yield return pa;
                }
            }
        }

        /// <summary>
        /// Gets the number of Physical Arrays in the ArraySetData object.
        /// </summary>
        public int PhysicalArrayCount
        {
            get
            {
                return physicalArrays.Count;
            }
        }

        /// <summary>
        /// Gets the number of User Attributes in the ArraySetData object.
        /// </summary>
        public int UserAttrCount
        {
            get
            {
                return userAttributes.Count;
            }
        }


        /// <summary>
        /// Gets the default array name on an isPlannedRun execution.
        /// Format = FileBaseName_(ArrayTypeName) for
        /// physical array entries created by sample prep study start screen.
        /// </summary>
        /// <param name="arrayFileName">Physical array file name.</param>
        /// <param name="arrayType">Physical array type name.</param>
        /// <param name="position">Position of the array.</param>
        /// <returns>String containing the array name.</returns>
        public string GetDefaultArrayName(string arrayFileName, string arrayType, string position)
        {
            // Builds FileName_(Type)[_Position] and then adds _RepN until no existing array has
            // that name. For example, "S1", "HG", "A1" gives "S1_(HG)_A1", then "S1_(HG)_A1_Rep2",
            // then "_Rep3". Numbering starts at 2 because repCount begins at 1 and is incremented
            // before use.
            string baseName;
            string arrayName;
            int repCount = 1;

            if(string.IsNullOrEmpty(arrayFileName))
            {
                throw new ApplicationException("There is no sample file name entered.");
            }
            

            if(string.IsNullOrEmpty(arrayType))
            {
                throw new ApplicationException("There is no probe array type entered.");
            }
            

            baseName = arrayFileName + "_(" + arrayType + ")";
            // Position is optional. Null or empty leaves it out of the name, and the underscore is
            // left out with it.
            if (!string.IsNullOrEmpty(position))
            {
                baseName += "_" + position;
            }
            arrayName = baseName;

            // The loop ends because the list is finite and each pass tries a new suffix.
            while (true)
            {
                if(GetPhysicalArrayByArrayName(arrayName)==null)
                {
                    return arrayName;
                }

                repCount++;
                arrayName = baseName + "_Rep" + repCount;
            }
        }
        
        /// <summary>
        /// Get a Physical Array from the iterator using its Array Name.
        /// </summary>
        /// <param name="arrayName">Name of Array to look for.</param>
        /// <returns>Return a Physical Array if found, null otherwise.</returns>
        public PhysicalArray GetPhysicalArrayByArrayName(string arrayName)
        {
            foreach (PhysicalArray pa in PhysArrayIterator)
            {
                // The match ignores case, so "s1_(hg)" collides with "S1_(HG)". The GUID lookup
                // below, by contrast, is exact.
                if (pa.ArrayName.ToUpper() == arrayName.ToUpper())
                {
                    return pa;
                }
            }
            return null;

        }

        /// <summary>
        /// Get a Physical Array from the iterator using its GUID property.
        /// </summary>
        /// <param name="arrayID">ID of Array.</param>
        /// <returns>Return a Physical Array if found, null otherwise.</returns>
        public PhysicalArray GetPhysicalArrayByArrayID(string arrayID)
        {
            foreach (PhysicalArray pa in PhysArrayIterator)
            {
                // An exact, case-sensitive match. The first array with this GUID wins.
                if (pa.GUID == arrayID)
                {
                    return pa;
                }
            }
            return null;
        }
   
        /// <summary>
        /// Gets a Physical Array from its vector based on a given index.
        /// </summary>
        /// <param name="index">Index of the Physical Array to return.</param>
        /// <returns>A Physical Array.</returns>
        public PhysicalArray GetPhysicalArray(int index)
        {
            // An index outside 0..PhysicalArrayCount-1 throws ArgumentOutOfRangeException.
            return physicalArrays[index];
        }

        /// <summary>
        /// Puts a Physical Array into the vector.
        /// </summary>
        /// <param name="pa">A Physical Array to add.</param>
        public void AddPhysicalArray(PhysicalArray pa)
        {
            // GUID, ArrayName, LibraryPackageName and MasterFileGUID must all be non-empty.
            // Neither name nor GUID is checked for duplicates, so callers wanting unique names
            // should use GetDefaultArrayName.
            if(string.IsNullOrEmpty(pa.GUID))
            {
                throw new Exception("Physical Array GUID is not set.");
            }

            if(string.IsNullOrEmpty(pa.ArrayName))
            {
                throw new Exception("Physical Array name is not set.");
            }

            if(string.IsNullOrEmpty(pa.LibraryPackageName))
            {
                throw new Exception("Physical Array library pkg name is not set.");
            }

            if(string.IsNullOrEmpty(pa.MasterFileGUID))
            {
                throw new Exception("Physical Array media file GUID is not set.");
            }
            physicalArrays.Add(pa);
        }

        /// <summary>
        /// Puts a list of Physical Arrays into the vector.
        /// </summary>
        /// <param name="paList">List of Physical Arrays to add.</param>
        public void AddPhysicalArrays(List<PhysicalArray> paList)
        {
            // Arrays are added one at a time. If one is rejected, those before it stay in the
            // list.
            foreach (PhysicalArray pa in paList)
            {
                AddPhysicalArray(pa);
            }
        }

        /// <summary>
        /// Puts an enumerable list of Physical Arrays into the vector.
        /// </summary>
        /// <param name="paList">IEnumerable list of Physical Arrays to add.</param>
        public void AddPhysicalArrays(IEnumerable<PhysicalArray> paList)
        {
            // Same as the List overload: a rejected array stops the loop, but earlier additions
            // are kept.
            foreach (PhysicalArray pa in paList)
            {
                AddPhysicalArray(pa);
            }
        }


        /// <summary>
        /// Gets a User Attribute from its vector with the given index.
        /// </summary>
        /// <param name="index">Index of User Attribute to get.</param>
        /// <returns>The User Attribute object.</returns>
        public UserAttribute GetUserAttribute(int index)
        {
            // An index outside 0..UserAttrCount-1 throws ArgumentOutOfRangeException.
            return userAttributes[index];
        }

        /// <summary>
        /// Puts a new User Attribute into the vector.
        /// </summary>
        /// <param name="ua">The User Attribute object to add.</param>
        public void AddUserAttribute(UserAttribute ua)
        {
            // Only the name is required. Duplicates of name and namespace are not checked here;
            // ReplaceOrAddUserAttribute avoids them.
            if(string.IsNullOrEmpty(ua.Name))
            {
                throw new Exception("User Attribute name is not set.");
            }
            userAttributes.Add(ua);
        }

        /// <summary>
        /// Puts a new User Attribute list into the vector.
        /// </summary>
        /// <param name="uaList">List of User Attribute objects to add.</param>
        public void AddUserAttributes(List<UserAttribute> uaList)
        {
            foreach (UserAttribute ua in uaList)
            {
                AddUserAttribute(ua);
            }
        }

        /// <summary>
        /// Does a case sensitive search for a User Attribute
        /// based on its name.  If found, a reference is returned to the objcet.
        /// (the empty string namespace is used).
        /// If not found, null is returned.
        /// </summary>
        /// <param name="name">The name of the user attribute.</param>
        /// <param name="attr">Reference to a User Attribute parameter to set.</param>
        public void FindUserAttribute(string name, ref UserAttribute attr)
        {
            // Searches only attributes whose NameSpace is the empty string.
            FindUserAttribute(name, string.Empty, ref attr);
        }

        /// <summary>
        /// Does a case sensitive search for a User Attribute
        /// based on its name and NameSpace.  If found, a reference is returned to the objcet.
        /// If not found, null is returned.
        /// </summary>
        /// <param name="name">The name of the user attribute.</param>
        /// <param name="namespc">The name space of the user attribute.</param>
        /// <param name="attr">Reference to a User Attribute parameter to set.</param>
        public void FindUserAttribute(string name, string namespc, 
            ref UserAttribute attr)
        {
            // Name and namespace are matched case-sensitively, and the first match is returned.
            // attr is set to null when nothing matches.
            for (int i = 0; i < userAttributes.Count; i++)
            {
                if (userAttributes[i].Name.Equals(name) 
                    && userAttributes[i].NameSpace.Equals(namespc))
                {
                    attr = userAttributes[i];
                    return;
                }

            }
            attr = null;
        }

        /// <summary>
        /// Removes a User Attribute from the vector.
        /// </summary>
        /// <param name="ua">User Attribute to remove.</param>
        public void RemoveUserAttribute(UserAttribute ua)
        {
            // List.Remove removes only the first element that Equals ua, and does nothing if none
            // does.
            userAttributes.Remove(ua);
        }

        /// <summary>
        /// If the user attribute exists which matches the namespace and it's
        /// name then replace it. If no matching attribute is found then add
        /// a new attribute to the list.
        /// </summary>
        /// <param name="UA">New User Attribute to set</param>
        public void ReplaceOrAddUserAttribute(UserAttribute UA)
        {
            // An attribute matches only if both NameSpace and Name are equal. A match is replaced
            // at the same index, so order is kept. Only an unmatched attribute goes through
            // AddUserAttribute's name check.
            int Position=-1;
            int iUA = 0;
            foreach (UserAttribute ua in userAttributes)
            {
                if (ua.NameSpace == UA.NameSpace)
                {
                    if (ua.Name == UA.Name)
                    {
                        Position=iUA;
                        break;
                    }
                }
                iUA++;
            }
            if (Position!=-1)
            {
                // The replacement goes in without the empty-name check that AddUserAttribute
                // makes.
                userAttributes[Position]=UA;
            }
            else
            { 
                AddUserAttribute(UA);
            }
        }

       /// <summary>
       /// Removes a User Attribute from the vector based on its name.
       /// (the empty string namespace is used).
       /// </summary>
       /// <param name="name">Name of the User Attribute to remove.</param>
        public void RemoveUserAttribute(string name)
        {
            // Removes only an attribute whose NameSpace is the empty string.
            RemoveUserAttribute(name, string.Empty);
        }

       /// <summary>
       /// Removes a User Attribute from the vector based on its name bnad NameSpace.
       /// </summary>
       /// <param name="name">Name of the User Attribute to remove.</param>
       /// <param name="namespc">NameSpace of the User Attribute to remove.</param>
        public void RemoveUserAttribute(string name, string namespc)
        {
            // Only the first attribute matching both name and namespace is removed. Nothing
            // happens if none matches.
            for (int i = 0; i < userAttributes.Count; i++)
            {
                if (userAttributes[i].Name.Equals(name) 
                    && userAttributes[i].NameSpace.Equals(namespc))
                {
                    RemoveUserAttribute(i);
                    return;
                }

            }
        }

        /// <summary>
        /// Removes a User Attribute at the given index.
        /// </summary>
        /// <param name="index">Index of the user attribute to remove.</param>
        public void RemoveUserAttribute(int index)
        {
            userAttributes.RemoveAt(index);
        }

        /// <summary>
        /// Removes all Physical Arrays from the internal vector.
        /// </summary>
        public void RemoveAllPhysicalArrays()
        {
            physicalArrays.Clear();
        }

        /// <summary>
        /// Resets all properties and clears the Physical Array and User Attribute vectors.
        /// </summary>
        public void Clear()
        {
            // Returns to the array set type, which is the default for a new object.
            IsArraySetData      = true;

            // Necessary to reset.
            GUID                = string.Empty;

            // Optional.
            OriginalProjectName = string.Empty;
            CreatedDateTime     = string.Empty;
            CreatedBy           = string.Empty;
            // The empty string passes the CreatedStep check, so this cannot throw.
            CreatedStep         = string.Empty;
            FilePath            = string.Empty;

            // Clear the Physical Array vector.
            physicalArrays.Clear();

            // Clear the User Attribute vector.
            userAttributes.Clear();
        }

        /// <summary>
        /// Write the data to an Array Set file.
        /// </summary>
        /// <param name="writer">Output XML stream.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Called by XmlSerializer through IXmlSerializable. The writer does the actual output.
            ArraySetWriter.Write(writer, this);
        }

        /// <summary>
        /// Read data from an Array Set file.
        /// </summary>
        /// <param name="reader">Input XML stream.</param>
        public void ReadXml(XmlReader reader)
        {
            // Unlike the path overload of Parse, this does not clear existing data first, so
            // parsed arrays and attributes are appended.
            ArraySetParser.Parse(reader, this);
        }

        /// <summary>
        /// This method is required by IXmlSerializable (.Net-based only).
        /// </summary>
        /// <returns>The XML Schema.</returns>
        public XmlSchema GetSchema()
        {
            // Returning null is the usual value for IXmlSerializable.GetSchema.
            return null;
        }


    } // end of class ArraySetData
}
