using System;
using System.Xml;
using CalvinUtils;

namespace Zensaro.Calvin.ArraySetIO
{
	/// <summary>
	/// This is used for writing the ArraySetFile.
	/// </summary>
	public class ArraySetWriter : ArraySetIO
	{
		#region Constructors

		/// <summary>
		/// The writer is used only through its static Write methods, so no instance is ever
		/// created.
		/// </summary>
		private ArraySetWriter() { }

		#endregion

		#region Public Method Implementations

		/// <summary>
		/// Writes the given <c>ArraySetData</c> structure to the given file
		/// in ArraySetFile XML format.
		/// </summary>
		/// <param name="path">path to the ArraySetFile xml file</param>
		/// <param name="data">The <c>ArraySetData</c> to be written to the XML file.</param>
		public static void Write(string path, ArraySetData data)
		{
			// Create the xml writer.
			using (XmlWriter writer = XmlWriter.Create(path,IOUtils.GetXmlWriterSettings()))
			{
				// Disposing the writer at the end of the using block flushes and closes the file,
				// so an exception thrown part-way through can leave a partial XML file behind.
				Write(writer, data);
			}
		}

		/// <summary>
		/// Writes the given <c>ArraySetData</c> structure with an <c>XmlWriter</c>.
		/// </summary>
		/// <param name="writer">The XmlWriter to write contents.</param>
		/// <param name="data">The <c>ArraySetData</c> to be written to the XML file.</param>
		public static void Write(XmlWriter writer, ArraySetData data)
		{
			// Remembers whether this call opened the document, so the end-document step is paired
			// with the start-document step only when both were done here.
			bool isStart = false;

			// Make sure the xml writer has started a document.
			if (writer.WriteState == System.Xml.WriteState.Start)
			{
				isStart = true;
				writer.WriteStartDocument();
			}

			// A set with IsArraySetData false is written as a template, which has no physical
			// arrays and no original project name or created step.
			if (data.IsArraySetData)
			{
				WriteArraySetDataElement(writer, data);
			}
			else
			{
				// Template output keeps only the type, version, GUID, creation details and user
				// attributes.
				WriteTemplateFileElement(writer, data);
			}

			// Only if we were the writer that started should we end.
			// This is in case we are appending a document to an existing XmlWriter.
			if (isStart)
			{
				writer.WriteEndDocument();
			}
		}
		#endregion

		#region Write Methods

		/// <summary>
		/// Writes the template file element to the <c>XmlWriter</c>.
		/// </summary>
		/// <param name="writer">The <c>XmlWriter</c> to write the file element.</param>
		/// <param name="data">The <c>ArraySetData</c> to write.</param>
		private static void WriteTemplateFileElement(XmlWriter writer, ArraySetData data)
		{
			// Template and array set share the same attribute and user-attribute writers, so a
			// change to a shared writer affects both formats.
			writer.WriteStartElement(TEMPLATE_FILE_ELEM);

			// Write the attributes
			WriteTemplateFileAttributes(writer, data);

			// Write the User Attributes
			if (data.UserAttrCount > 0)
			{
				WriteUserAttributesElement(writer, data);
			}

			// Each start element is paired with an end element in the same method, so the nesting
			// stays balanced even when optional children are skipped.
			writer.WriteEndElement();
		}
		/// <summary>
		/// Writes the full array set: attributes first, then the PhysicalArrays container, then the
		/// UserAttributes container. XmlWriter requires every attribute to be written before any
		/// child element.
		/// </summary>
		private static void WriteArraySetDataElement(XmlWriter writer, ArraySetData data)
		{
			writer.WriteStartElement(ARRAY_SET_FILE_ELEM);

			// Write the attributes
			WriteArraySetDataAttributes(writer, data);

			// Write the physical Arrays if there are any.
			if (data.PhysicalArrayCount > 0)
			{
				// The PhysicalArrays container is left out entirely when there are no arrays,
				// rather than written empty.
				WritePhysicalArraysElement(writer, data);
			}

			// Write the User Attributes
			if (data.UserAttrCount > 0)
			{
				WriteUserAttributesElement(writer, data);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the attributes of the template file element.
		/// </summary>
		/// <param name="writer">The Xml writer to write the attributes.</param>
		/// <param name="data">The <c>ArraySetData</c> to write.</param>
		private static void WriteTemplateFileAttributes(XmlWriter writer, ArraySetData data)
		{
			// Type and version are written even when null or empty. They come before the GUID
			// check, but nothing is flushed before that check can throw.
			writer.WriteAttributeString(TYPE_ATTR, data.Type);
			writer.WriteAttributeString(VERSION_ATTR, data.Version);

			// A missing GUID throws while the root element is still open, so a caller that owns
			// the writer is left with an unfinished document.
			if (!string.IsNullOrEmpty(data.GUID))
				writer.WriteAttributeString(GUID_ATTR, data.GUID);
			else
				throw new System.Exception("TemplateFile required attribute: GUID not set.");

			// This attribute name is a literal, not a shared constant, so any renaming has to be
			// made here and in every other writer that uses it.
			if (!string.IsNullOrEmpty(data.CreatedDateTime))
				writer.WriteAttributeString("CreatedDateTime", data.CreatedDateTime);

			if (!string.IsNullOrEmpty(data.CreatedBy))
				writer.WriteAttributeString(CREATED_BY_ATTR, data.CreatedBy);
		
		}
		/// <summary>
		/// Same rules as the template attributes, plus the optional original project name and
		/// created step.
		/// </summary>
		private static void WriteArraySetDataAttributes(XmlWriter writer, ArraySetData data)
		{
			writer.WriteAttributeString(TYPE_ATTR, data.Type);
			writer.WriteAttributeString(VERSION_ATTR, data.Version);

			if (!string.IsNullOrEmpty(data.GUID))
			{
				writer.WriteAttributeString(GUID_ATTR, data.GUID);
			}
			else
				throw new System.Exception("ArraySetFile required attribute: GUID not set.");

			if (!string.IsNullOrEmpty(data.OriginalProjectName))
				writer.WriteAttributeString(ORIG_PROJ_NAME_ATTR, data.OriginalProjectName);

			if (!string.IsNullOrEmpty(data.CreatedDateTime))
				writer.WriteAttributeString("CreatedDateTime", data.CreatedDateTime);

			if (!string.IsNullOrEmpty(data.CreatedBy))
				writer.WriteAttributeString(CREATED_BY_ATTR, data.CreatedBy);

			if (!string.IsNullOrEmpty(data.CreatedStep))
				writer.WriteAttributeString(CREATED_STEP_ATTR, data.CreatedStep);
		}
		/// <summary>
		/// Writes the PhysicalArrays element and all its PhysicalArray elements.
		/// </summary>
		/// <param name="writer">The XmlWriter to write the element.</param>
		/// <param name="data">The <c>ArraySetData</c> with the Physical Arrays collection.</param>
		private static void WritePhysicalArraysElement(XmlWriter writer, ArraySetData data)
		{
			// Arrays are written in the order the iterator yields them.
			writer.WriteStartElement(PHYSICAL_ARRAYS_ELEM);

			foreach (PhysicalArray physArray in data.PhysArrayIterator)
			{
				WritePhysicalArrayElement(writer, physArray);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the given <c>PhysicalArray</c> object.
		/// </summary>
		/// <param name="writer">The Xml writer to write the element.</param>
		/// <param name="data">The <c>PhysicalArray</c> to write.</param>
		private static void WritePhysicalArrayElement(XmlWriter writer, PhysicalArray data)
		{
			writer.WriteStartElement(PHYSICAL_ARRAY_ELEM);

			// Write the attributes
			WritePhysicalArrayAttributes(writer, data);

			// Array attributes become child elements, so they have to come after all of
			// WritePhysicalArrayAttributes.
			foreach (ArrayAttribute attr in data.ArrayAttrIterator)
				WriteArrayAttribute(writer, attr);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the given <c>ArrayAttribute</c>.
		/// </summary>
		/// <param name="writer">The <c>XmlWriter</c> to write the element.</param>
		/// <param name="data">The <c>ArrayAttribute</c> to wright.</param>
		private static void WriteArrayAttribute(XmlWriter writer, ArrayAttribute data)
		{
			writer.WriteStartElement(ARRAY_ATTR_ELEM);
			writer.WriteAttributeString(NAME_ATTR, data.Name);
			// The value is written as element text, and XmlWriter escapes any markup characters in
			// it.
			writer.WriteValue(data.Value);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the physical array element attributes.
		/// </summary>
		/// <param name="writer">The <c>XmlWriter</c> to write the attributes.</param>
		/// <param name="data">The <c>PhysicalArray</c> with the attribu data.</param>
		private static void WritePhysicalArrayAttributes(XmlWriter writer, PhysicalArray data)
		{
			writer.WriteAttributeString(TYPE_ATTR, data.Type);
			writer.WriteAttributeString(GUID_ATTR, data.GUID);

			// The array name is always written, even when empty, because the constructor and Clear
			// both set it to an empty string.
			writer.WriteAttributeString(ARRAY_NAME_ATTR, data.ArrayName);

			if (!string.IsNullOrEmpty(data.DalrizoBarcode))
				writer.WriteAttributeString(AFFY_BARCODE_ATTR, data.DalrizoBarcode);

			writer.WriteAttributeString(MEDIA_TYPE_ATTR, data.MediaType);

			// A row or column of -1, the constructor and Clear default, means unset, and the
			// attribute is left out. Zero and any positive value are written.
			if (data.MediaRow > -1)
				writer.WriteAttributeString(MEDIA_ROW_ATTR, data.MediaRow.ToString());

			if (data.MediaCol > -1)
				writer.WriteAttributeString(MEDIA_COL_ATTR, data.MediaCol.ToString());

			if (!string.IsNullOrEmpty(data.MediaFileName))
				writer.WriteAttributeString(MEDIA_FILENAME_ATTR, data.MediaFileName);

			if (!string.IsNullOrEmpty(data.MediaFileGUID))
				writer.WriteAttributeString(MEDIA_FILE_GUID_ATTR, data.MediaFileGUID);

			writer.WriteAttributeString(LIB_PKG_ATTR, data.LibraryPackageName);

			if (!string.IsNullOrEmpty(data.MasterFileName))
				writer.WriteAttributeString(MASTER_FILENAME_ATTR, data.MasterFileName);

			// The master file GUID defaults to the all-zero GUID string, so this attribute is
			// always present.
			writer.WriteAttributeString(MASTER_FILE_GUID_ATTR, data.MasterFileGUID);
			writer.WriteAttributeString(PAT_ASSIGN_ATTR, data.PATAssignmentMethod);

			if (!string.IsNullOrEmpty(data.CreatedDateTime))
				writer.WriteAttributeString("CreatedDateTime", data.CreatedDateTime);

			if (!string.IsNullOrEmpty(data.CreatedBy))
				writer.WriteAttributeString(CREATED_BY_ATTR, data.CreatedBy);
			
			// The created step is always written and defaults to None here, while the array-set
			// writer leaves it out when it is empty.
			writer.WriteAttributeString(CREATED_STEP_ATTR, data.CreatedStep);
			
			if (!string.IsNullOrEmpty(data.Comment))
				writer.WriteAttributeString(COMMENT_ATTR, data.Comment);
		}

		/// <summary>
		/// Writes the <c>UserAttributes</c> element and all the <c>UserAttribute</c> elements.
		/// </summary>
		/// <param name="writer">The <c>XmlWriter</c> to write the elements.</param>
		/// <param name="data">The <c>ArraySetData</c> containing the UserAttributes to write.</param>
		private static void WriteUserAttributesElement(XmlWriter writer, ArraySetData data)
		{
			// The UserAttributes container is written only when the caller's count is above zero.
			writer.WriteStartElement(USER_ATTRS_ELEM);

			foreach (UserAttribute userAttr in data.UserAttrIterator)
			{
				WriteUserAttributeElement(writer, userAttr);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes a <c>UserAttribute</c> element and all its sub-elements.
		/// </summary>
		/// <param name="writer">The <c>XmlWriter</c> to write the elements.</param>
		/// <param name="data">The <c>UserAttribute</c> to write.</param>
		private static void WriteUserAttributeElement(XmlWriter writer, UserAttribute data)
		{
			// Child order is fixed: value elements first, then control elements.
			writer.WriteStartElement(USER_ATTR_ELEM);

			// Write the element attributes.
			WriteUserAttrAttributes(writer, data);

			// Write the value elements - there should be at least one.
			foreach (string val in data.UserAttrValueIterator)
				WriteUserAttrValueElement(writer, val);

			// Write the control elements if there are any.
			foreach (string control in data.ControlItemIterator)
				WriteControleElement(writer, control);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the attributes of the <c>UserAttribute</c> element.
		/// </summary>
		/// <param name="writer">The <c>XmlWriter</c> to write the attributes.</param>
		/// <param name="data">The <c>UserAttribute</c> to write.</param>
		private static void WriteUserAttrAttributes(XmlWriter writer, UserAttribute data)
		{
			writer.WriteAttributeString(NAME_ATTR, data.Name);
			writer.WriteAttributeString(TYPE_ATTR, data.Type);
			// Boolean.ToString gives True or False, and lowering it gives the true and false forms
			// that XML booleans use.
			writer.WriteAttributeString(REQUIRED_ATTR, data.Required.ToString().ToLower());

			if (!string.IsNullOrEmpty(data.DefaultValue))
				writer.WriteAttributeString(DEFAULT_VALUE_ATTR, data.DefaultValue);

			if (!string.IsNullOrEmpty(data.NameSpace))
				writer.WriteAttributeString(NAMESPACE_ATTR, data.NameSpace);
		}

		/// <summary>
		/// Writes a <c>UserAttribute</c> value element.
		/// </summary>
		/// <param name="writer">The <c>XmlWriter</c> to write the value element.</param>
		/// <param name="data">The value text of the element.</param>
		private static void WriteUserAttrValueElement(XmlWriter writer, string data)
		{
			writer.WriteStartElement(USER_ATTR_VALUE_ELEM);
			writer.WriteValue(data);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes a <c>UserAttribute</c> control element.
		/// </summary>
		/// <param name="writer">The <c>XmlWriter</c> to write the control element.</param>
		/// <param name="data">The value text of the element.</param>
		private static void WriteControleElement(XmlWriter writer, string data)
		{
			writer.WriteStartElement(CONTROL_ELEM);
			// A control is written as an attribute on an empty element, unlike a user value, which
			// is written as text.
			writer.WriteAttributeString(VALUE_ATTR, data);
			writer.WriteEndElement();
		}
		#endregion
	}
}
