using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DataAccess.Configuration;

namespace AGATHA_Resources
{
    /// <summary>
    /// A settings file in XML (application.settings, profile.settings). Settings without a
    /// category are Parameter elements under the root; a category is a Category element holding
    /// its own Parameter elements:
    /// <code>
    /// &lt;Settings&gt;
    ///   &lt;Parameter key="last.profile" value="Default" /&gt;
    ///   &lt;Category name="jalbelix"&gt;
    ///     &lt;Parameter key="hostname" value="..." /&gt;
    ///   &lt;/Category&gt;
    /// &lt;/Settings&gt;
    /// </code>
    /// The file is read when the object is made; changes are written by Save, or by Dispose when
    /// there are unsaved changes. A missing file is read as empty and written on the first save.
    /// </summary>
    public class XMLConfigurationFile : IConfigurationFile
    {
        private const string RootElement = "Settings";
        private const string CategoryElement = "Category";
        private const string ParameterElement = "Parameter";
        private const string NameAttribute = "name";
        private const string KeyAttribute = "key";
        private const string ValueAttribute = "value";

        private readonly string _filePath;
        private readonly XDocument _document;

        public XMLConfigurationFile(string filePath)
        {
            _filePath = filePath;
            if (File.Exists(filePath) && new FileInfo(filePath).Length > 0)
            {
                using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    _document = XDocument.Load(stream);
                }
            }
            else
            {
                _document = new XDocument(new XElement(RootElement));
            }
        }

        public bool Changed { get; private set; }

        public string GetSetting(string key, string category = null)
        {
            return (string)FindParameter(FindCategory(category, false), key)?.Attribute(ValueAttribute);
        }

        public void SetSetting(string key, string value, string category = null)
        {
            var parent = FindCategory(category, true);
            var parameter = FindParameter(parent, key);
            if (parameter == null)
            {
                parameter = new XElement(ParameterElement, new XAttribute(KeyAttribute, key));
                parent.Add(parameter);
            }
            else if ((string)parameter.Attribute(ValueAttribute) == value)
            {
                return;
            }

            parameter.SetAttributeValue(ValueAttribute, value);
            Changed = true;
        }

        public void RemoveSetting(string key, string category = null)
        {
            var parameter = FindParameter(FindCategory(category, false), key);
            if (parameter == null) return;
            parameter.Remove();
            Changed = true;
        }

        public IEnumerable<KeyValuePair<string, string>> GetSettingsByCategory(string category)
        {
            return ReadParameters(FindCategory(category, false)).ToList();
        }

        public Dictionary<string, string> GetConfiguration()
        {
            var configuration = new Dictionary<string, string>();
            foreach (var setting in ReadParameters(_document.Root))
            {
                configuration[setting.Key] = setting.Value;
            }
            return configuration;
        }

        public void Save()
        {
            _document.Save(_filePath);
            Changed = false;
        }

        public void SaveAs(Stream stream)
        {
            _document.Save(stream);
            Changed = false;
        }

        public void Dispose()
        {
            if (Changed) Save();
        }

        /// <summary>
        /// A null category stands for the root. A missing category is added only when create is
        /// true; otherwise null is returned.
        /// </summary>
        private XElement FindCategory(string category, bool create)
        {
            var root = _document.Root;
            if (category == null) return root;

            var element = root.Elements(CategoryElement).FirstOrDefault(e => (string)e.Attribute(NameAttribute) == category);
            if (element == null && create)
            {
                element = new XElement(CategoryElement, new XAttribute(NameAttribute, category));
                root.Add(element);
            }
            return element;
        }

        private static XElement FindParameter(XElement parent, string key)
        {
            return parent?.Elements(ParameterElement).FirstOrDefault(e => (string)e.Attribute(KeyAttribute) == key);
        }

        private static IEnumerable<KeyValuePair<string, string>> ReadParameters(XElement parent)
        {
            if (parent == null) return Enumerable.Empty<KeyValuePair<string, string>>();
            return parent.Elements(ParameterElement)
                .Select(e => new KeyValuePair<string, string>((string)e.Attribute(KeyAttribute), (string)e.Attribute(ValueAttribute)));
        }
    }
}
