/*
 * Wraps one input file path as a selectable list item, exposing its file name forms, an array type
 * and a selection flag. The array type is either passed in by the caller or, with the one-argument
 * constructor, read from a named parameter inside the file itself.
 */
using System.IO;

using Zensaro.Data.Calvin;

using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    public class InputFile : BaseVM
    {
        private bool _isSelected;
        public string FilePath { get; private set; }

        public string FileName
        {
            get
            {
                // A null or empty path gives an empty string rather than Path's null result.
                return !string.IsNullOrEmpty(FilePath) ? Path.GetFileName(FilePath) : string.Empty;
            }
        }

        public string FileNameWithoutExtension
        {
            get
            {
                return !string.IsNullOrEmpty(FilePath) ? Path.GetFileNameWithoutExtension(FilePath) : string.Empty;
            }
        }

        public string ArrayType { get; private set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Returning on an equal value means OnPropertyChanged runs only on a real change.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public InputFile(string filePath)
        {
            FilePath = filePath;
            
            // File.OpenRead throws if the path cannot be opened; if the parameter is not found,
            // ArrayType stays null.
            if (SpecializedCalvinParameterReader.FindParameter(File.OpenRead(filePath), "zensaro-array-type", out IParameter arrayTypeParam))
                this.ArrayType = arrayTypeParam.ValueString;
        }

        public InputFile(string filePath, string arrayType)
        {
            FilePath = filePath;
            ArrayType = arrayType;
        }

    }
}
