/*
 * Reads an Array Set or Template XML document into an ArraySetData by walking an XmlReader forward
 * once. Parse finds the ArraySetFile or TemplateFile element, sets IsArraySetData from which one
 * it saw, and hands the reader to a per-root routine. Each routine reads its attributes first,
 * steps back to the element, then loops over descendants until its own end tag, passing
 * PhysicalArray, ArrayAttribute, UserAttribute, UserAttributeValue and Control elements to their
 * own routines. Unrecognized attributes on the roots, PhysicalArray and UserAttribute, and missing
 * required values, raise exceptions and leave data partly filled.
 */
using System;
using System.Xml;

namespace Zensaro.Calvin.ArraySetIO
{
	/// <summary>
	/// Parses Array Set and Template files into ArraySetData.
	/// </summary>
	public class ArraySetParser : ArraySetIO
	{
		/// <summary>
		/// Private so that no instance can be created; every member is static.
		/// </summary>
		private ArraySetParser()
		{
		}

		/// <summary>
		/// Clears data first and sets FilePath afterwards, because Clear resets FilePath to empty;
		/// swapping the two lines would lose the path.
		/// </summary>
		public static void Parse(string path, ArraySetData data)
		{
			data.Clear();
			data.FilePath = path;
			
	        // The using block disposes the reader even when parsing throws partway through.
	        using(XmlReader reader = new XmlTextReader(path))
			{
				Parse(reader, data);
				reader.Close();
			}
		}

        /// <summary>
        /// Does not clear data, so a caller that passes a reader directly, as ArraySetData.ReadXml
        /// does, adds to whatever the object already holds.
        /// </summary>
        public static void Parse(XmlReader reader, ArraySetData data)
        {
            // With the resolver turned off, an XmlTextReader does not fetch the DTD or other
            // external resources the document references; other reader types keep whatever
            // settings they were created with.
            if (reader is XmlTextReader)
            {
                ((XmlTextReader)reader).XmlResolver = null;
            }

            // Elements other than the two roots are skipped here; each root routine consumes
            // everything up to the root's end tag, and this loop then runs on to the end of the
            // document.
            while (reader.Read())
            {
                // If we are at an element open tag...
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // If this is the Array Set File element...
                    if (reader.LocalName == ARRAY_SET_FILE_ELEM)
                    {
                        // The Type property of ArraySetData is derived from this flag, so the root
                        // element's name decides the type, not any Type attribute in the file.
                        data.IsArraySetData = true;

                        ParseArraySetDataElement(reader, ref data);
                    }
                    else
                    {
                        if (reader.LocalName == TEMPLATE_FILE_ELEM)
                        {
                            // Marks the data as a template, so its Type reports the template
                            // string.
                            data.IsArraySetData = false;
                            ParseTemplateFileElement(reader, ref data);
                        }
                    }
                }

            } // While not at end of file...
        }

        /// <summary>
        /// A template takes only header attributes and UserAttribute children; any other
        /// descendant, including PhysicalArray, is read past and discarded.
        /// </summary>
        private static void ParseTemplateFileElement(XmlReader reader, ref ArraySetData data)
        {
            // parse attributes for this element
            if (reader.HasAttributes)
            {
                ParseTemplateFileAttributes(reader, ref data);
                // Returns from the last attribute to the element node; IsEmptyElement reports
                // false on an attribute node, so without this step a self-closing element would
                // send the loop below past its end.
                reader.MoveToElement();
            }

            // parse elements for this element
            if (reader.IsEmptyElement == false)
            {
                // The loop reads every descendant, so UserAttribute elements are found at any
                // depth, such as inside a UserAttributes wrapper.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName == USER_ATTR_ELEM)
                        {
                            ParseUserAttrElement(reader, ref data);
                        }
                    }
                    else
                    {
                        if (reader.NodeType == XmlNodeType.EndElement)
                        { 
                            if (reader.LocalName == TEMPLATE_FILE_ELEM)
                            {
                                // GUID is checked only when the closing tag is reached, so a
                                // self-closing TemplateFile never gets to this check.
                                if (string.IsNullOrEmpty(data.GUID))
                                {
                                    throw new Exception("Required attribute " + 
                                        "'GUID' not found.");
                                }
                                break;   
                            }         
                        }
                    }
                } // while reader is not at end of this elem
            }
        }

        /// <summary>
        /// Follows the same pattern as the template routine, but also collects PhysicalArray
        /// children and accepts more header attributes.
        /// </summary>
        private static void ParseArraySetDataElement(XmlReader reader, 
            ref ArraySetData data)
        {
            // parse attributes for this element
            if (reader.HasAttributes)
            {
                ParseArraySetDataAttributes(reader, ref data);
                reader.MoveToElement();
            }

            // parse elements for this element
            if (reader.IsEmptyElement == false)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName == PHYSICAL_ARRAY_ELEM)
                        {
                            ParsePhysicalArrayElement(reader, ref data);
                        }

                        if (reader.LocalName == USER_ATTR_ELEM)
                        {
                            ParseUserAttrElement(reader, ref data);
                        }
                    }
                    else
                    {
                        if (reader.NodeType == XmlNodeType.EndElement)
                        { 
                            if (reader.LocalName == ARRAY_SET_FILE_ELEM)
                            {
                                // As for templates, a missing GUID is detected only at the closing
                                // ArraySetFile tag.
                                if (string.IsNullOrEmpty(data.GUID))
                                {
                                    throw new Exception("Required attribute " + 
                                        "'GUID' not found.");
                                }
                                break;    
                            }          
                        }
                    }
                } // while reader is not at end of this elem
            }
        }

        /// <summary>
        /// A self-closing PhysicalArray skips the loop and is added with its attributes only.
        /// </summary>
        private static void ParsePhysicalArrayElement(XmlReader reader, 
            ref ArraySetData data)
        {
            PhysicalArray pa = new PhysicalArray();
            // parse attributes for this element
            if (reader.HasAttributes)
            {
                ParsePhysicalArrayAttributes(reader, ref pa);
                reader.MoveToElement();
            }

            // parse elements for this element
            if (reader.IsEmptyElement == false)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName == ARRAY_ATTR_ELEM)
                        {
                            ParseArrayAttrElement(reader, ref pa);
                        }
                    }
                    else
                    {
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (reader.LocalName == PHYSICAL_ARRAY_ELEM)
                            {
                                break;
                            }
                        }
                    }
                } // while reader is not at end of this elem
            }

            // Added only after its end tag is reached. AddPhysicalArray throws unless GUID,
            // ArrayName, LibraryPackageName and MasterFileGUID are all non-empty; MediaFileGUID is
            // not required.
            data.AddPhysicalArray(pa);
        }

        private static void ParsePhysicalArrayAttributes(XmlReader reader,
            ref PhysicalArray data)
        {
            for(int i=0; i<reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                // Matching is on the local name, so any namespace prefix is ignored. An attribute
                // name outside these cases fails the whole parse.
                switch (reader.LocalName)
                {
                    case TYPE_ATTR:
                        break;

                    case GUID_ATTR:
                        data.GUID = reader.Value;
                        break;

                    case ARRAY_NAME_ATTR:
                        data.ArrayName = reader.Value;
                        break;

                    case AFFY_BARCODE_ATTR:
                        // The AffyBarcode attribute is stored in the DalrizoBarcode property.
                        data.DalrizoBarcode = reader.Value;
                        break;

                    case MEDIA_TYPE_ATTR:
                        data.MediaType = reader.Value;
                        break;

                    case MEDIA_ROW_ATTR:
                        // Convert.ToInt32 throws FormatException on non-numeric text such as "A1",
                        // and OverflowException beyond the Int32 range.
                        data.MediaRow = Convert.ToInt32(reader.Value);
                        break;

                    case  MEDIA_COL_ATTR:
                        data.MediaCol = Convert.ToInt32(reader.Value);
                        break;

                    case  MEDIA_FILENAME_ATTR:
                        data.MediaFileName = reader.Value;
                        break;

                    case  MEDIA_FILE_GUID_ATTR:
                        data.MediaFileGUID = reader.Value;
                        break;

                    case LIB_PKG_ATTR:
                        data.LibraryPackageName = reader.Value;
                        break;

                    case MASTER_FILENAME_ATTR:
                        data.MasterFileName = reader.Value;
                        break;

                    case  MASTER_FILE_GUID_ATTR:
                        data.MasterFileGUID = reader.Value;
                        break;

                    case PAT_ASSIGN_ATTR:
                        data.PATAssignmentMethod = reader.Value;
                        break;

                    case  CREATED_DATE_TIME_ATTR:
                        data.CreatedDateTime = reader.Value;
                        break;

                    case CREATED_BY_ATTR:
                        data.CreatedBy = reader.Value;
                        break;

                    case CREATED_STEP_ATTR:
                        data.CreatedStep = reader.Value;
                        break;

                    case COMMENT_ATTR:
                        data.Comment = reader.Value;
                        break;

                    default:
                        throw new Exception("Unrecognized PhysicalArray " +
                            "attribute = " + reader.LocalName);
                }
            }
        }

        private static void ParseArrayAttrElement(XmlReader reader,
            ref PhysicalArray data)
        {
            ArrayAttribute attr = new ArrayAttribute();

            // handle Name attribute
            if (reader.HasAttributes)
            {
                // always get first one
                reader.MoveToAttribute(0);
                // Takes whichever attribute comes first as the name, whatever it is called; for
                // example, <ArrayAttribute Name="MediaRow">3</ArrayAttribute> yields name MediaRow
                // and value 3.
                attr.Name = reader.Value;

                reader.MoveToElement();
            }

            // parse elements for this element
            if (reader.IsEmptyElement == false)
            {
                while (reader.Read())
                {
                    // If the content is split into several text nodes, for example by an XML
                    // comment, each one overwrites Value and the last one wins.
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        // only expecting one value
                        attr.Value = reader.Value;
                    }
                    else
                    {
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (reader.LocalName == ARRAY_ATTR_ELEM)
                            {
                                // Added only at the closing tag; an element with no text still
                                // adds an attribute whose Value is whatever the default
                                // constructor set.
                                data.AddArrayAttribute(attr);
                                break;
                            }
                        }
                    }

                } // while reader is not at end of this elem
            }
            else
            {
                // A self-closing ArrayAttribute has no value and fails the whole parse.
                throw new Exception("Array Attribute Elements cannot "+
                    "be empty!");
            }
        }
        
        private static void ParseUserAttrElement(XmlReader reader,
            ref ArraySetData data)
        {
            UserAttribute attr = new UserAttribute();

            // parse attributes for this element
            if (reader.HasAttributes)
            {
                ParseUserAttrAttributes(reader, ref attr);
                reader.MoveToElement();
            }

            // parse elements for this element
            if (reader.IsEmptyElement == false)
            {

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                         // UserAttributeValue and Control children may repeat; each one adds
                         // another value or control item to the same attribute.
                         if (reader.LocalName == USER_ATTR_VALUE_ELEM)
                        {
                            ParseUserAttrValueElement(reader, ref attr);
                        }
                        else
                            if (reader.LocalName == CONTROL_ELEM)
                        {
                            ParseControlElement(reader, ref attr);
                        }
                    }
                    else
                    {
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (reader.LocalName == USER_ATTR_ELEM)
                            {
                                break;
                            }
                        }
                    }
                } // while reader is not at end of this elem
            }

            // AddUserAttribute throws when Name is empty, so a UserAttribute without a Name
            // attribute aborts the parse here.
            data.AddUserAttribute(attr);
        }

        private static void ParseUserAttrAttributes(XmlReader reader,
            ref UserAttribute data)
        {
            for(int i=0; i<reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                
                switch (reader.LocalName)
                {
                    case NAME_ATTR:
                        data.Name = reader.Value;
                        break;

                    case TYPE_ATTR:
                        data.Type = reader.Value;
                        break;

                    case REQUIRED_ATTR:
                        // Convert.ToBoolean accepts only "True" or "False" in any letter case;
                        // values such as "1" or "yes" throw FormatException.
                        data.Required = Convert.ToBoolean(reader.Value);
                        break;

                    case DEFAULT_VALUE_ATTR:
                        data.DefaultValue = reader.Value;
                        break;

                    case NAMESPACE_ATTR:
                        data.NameSpace = reader.Value;
                        break;

                    default:
                        throw new Exception("Unrecognized UserAttribute " +
                            "attribute = " + reader.LocalName);
                }
            }
        }

        /// <summary>
        /// Adds only the first text node, then breaks out with the reader still inside the element.
        /// The caller's loop then meets this element's end tag, ignores it and carries on. An
        /// element with no text adds nothing.
        /// </summary>
        private static void ParseUserAttrValueElement(XmlReader reader,
            ref UserAttribute data)
        {
            if (reader.IsEmptyElement == false)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        data.AddUserAttributeValue(reader.Value);
                        break;
                    }
                    else
                    {
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (reader.LocalName == USER_ATTR_VALUE_ELEM)
                            {
                                return;
                            }
                        }
                    }

                } // while reader is not at end of this elem
            }
        }

        private static void ParseControlElement(XmlReader reader,
            ref UserAttribute data)
        {
            // set the one value for this control item.
            if (reader.HasAttributes)
            {
                // always get first one
                reader.MoveToAttribute(0);

                // The value is the first attribute of the Control element, whatever that attribute
                // is named.
                data.AddControlItem(reader.Value);
            }
            else
            {
                // A Control element with no attributes fails the whole parse.
                throw new Exception("Control Element must have " + 
                    "a 'Value' attribute!");
            }
        }
            
        /// <summary>
        /// TemplateFile allows a narrower set of attributes than ArraySetFile: OriginalProjectName
        /// or CreatedStep on a template raises the unrecognized-attribute exception.
        /// </summary>
        private static void ParseTemplateFileAttributes(XmlReader reader,
            ref ArraySetData data)
        {
            for(int i=0; i<reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch(reader.LocalName)
                {
                    case TYPE_ATTR:
                        break;

                    // Type and Version are accepted without being stored or checked against
                    // ArraySetData.VERSION.
                    case VERSION_ATTR:
                        break;

                    case GUID_ATTR:
                        data.GUID = reader.Value;
                        break;

                    case CREATE_DATE_TIME_ATTR:
                        data.CreatedDateTime = reader.Value;
                        break;

                    case CREATED_BY_ATTR:
                        data.CreatedBy = reader.Value;
                        break;

                    default:
                        throw new Exception("Unrecognized TemplateFile " +
                            "attribute = " + reader.LocalName);
                }
            }
        }

        /// <summary>
        /// Accepts the template attributes plus OriginalProjectName and CreatedStep.
        /// </summary>
        private static void ParseArraySetDataAttributes(XmlReader reader, 
            ref ArraySetData data)
        {
            for(int i=0; i<reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch(reader.LocalName)
                {
                    case TYPE_ATTR:
                        break;

                    case VERSION_ATTR:
                        break;

                    case GUID_ATTR:
                        data.GUID = reader.Value;
                        break;

                    case ORIG_PROJ_NAME_ATTR:
                        data.OriginalProjectName = reader.Value;
                        break;

                    case CREATE_DATE_TIME_ATTR:
                        data.CreatedDateTime = reader.Value;
                        break;

                    case CREATED_BY_ATTR:
                        data.CreatedBy = reader.Value;
                        break;

                    case CREATED_STEP_ATTR:
                        // The CreatedStep setter resets the field to empty and throws for any
                        // value outside its fixed list; for example "Scanning" passes and "Scan"
                        // throws.
                        data.CreatedStep = reader.Value;
                        break;

                    default:
                        throw new Exception("Unrecognized ArraySetFile " +
                            "attribute = " + reader.LocalName);
                }
            }
        }
	}
}
