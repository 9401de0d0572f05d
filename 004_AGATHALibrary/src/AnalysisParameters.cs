namespace AGATHA_Library
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    [XmlRootAttribute("Parameters", Namespace = "", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class AnalysisParameters {
        
        private Parameter[] itemsField;
        
        [System.Xml.Serialization.XmlElementAttribute("Parameter", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227: Collection properties should be read only")]
        public Parameter[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }

        public static AnalysisParameters LoadConfig(string file)
        {
            AnalysisParameters parameters = null;
            try
            {
                if (!String.IsNullOrEmpty(file))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(AnalysisParameters));
                    StreamReader streamReader = new StreamReader(file);

                    parameters = (AnalysisParameters)xmlSerializer.Deserialize(streamReader);
                    streamReader.Close();
                }

                return parameters;
            }
            catch (Exception)
            {
                return parameters;
            }
        }

        /// <summary>
        /// Get The Array Type From Config File (analysis settings file)
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetArrayTypeFromConfig(string file)
        {
            AnalysisParameters parameters = LoadConfig(file);
            if (parameters?.Items == null) return String.Empty;

            string arrayType = String.Empty;
            foreach (var p in parameters.Items)
            {
                if (p.Name == "chip-type")
                {
                    return p.CurrentValue;
                }
            }

            return arrayType;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("Parameter")]
    public class Parameter {
        
        private string nameField;
        
        private string analysisField;
        
        private string currentValueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="name")]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="analysis")]
        public string Analysis {
            get {
                return this.analysisField;
            }
            set {
                this.analysisField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="currentValue")]
        public string CurrentValue {
            get {
                return this.currentValueField;
            }
            set {
                this.currentValueField = value;
            }
        }
    }
}
