/*
 * Reads reference-model files through the base reader and keeps their header parameters as an
 * ordered list of key/value text pairs. Open runs the base open, then InitializeData picks the
 * parameter layout by the detected file type. A file whose type is unknown, or that is a result
 * file, is closed again and reported as not opened. Parameters come from key=value rows in a
 * "Parameters" dataset or group of datasets, and lookups return the first matching key.
 */
using System.Collections.Generic;
using System.Data;

namespace Zensaro.Data.Hdf5
{
    public class Hdf5RefModelReader : Hdf5Reader
    {
        #region Properties (1) 

        protected List<KeyValuePair<string, string>> _parameters;

        #endregion Properties

        #region Protected methods (10) 

        protected override void InitializeData()
        {
            // Two file types share the older layout; for any other type no parameter list is built
            // here.
            if ((Hdf5FileType.APT1_REF_MODEL == _fileType)||(Hdf5FileType.APT1_5_REF_MODEL == _fileType))
            {
                // header paramters
                ReadHeaderParameterFromApt1();
            }
            else if (Hdf5FileType.APT2_REF_MODEL == _fileType)
            {
                // header paramters
                ReadHeaderParameterFromApt2();
            }
        }

        public override void Close()
        {
            base.Close();

            if (_parameters != null)
            {
                _parameters.Clear();
                _parameters = null;
            }
        }

        /// <summary>
        /// fileType reports the type detected by the base open, even when this reader then rejects
        /// the file.
        /// </summary>
        public override bool Open(string fileName,ref Hdf5FileType fileType)
        {
            fileType = Hdf5FileType.UNKNOWN;
            bool result = Open(fileName);
            fileType = _fileType;
            return result;
        }

        public override bool Open(string fileName)
        {
            bool result = base.Open(fileName);
            if(result)
            {
                InitializeData();
                if ((_fileType == Hdf5FileType.UNKNOWN) ||(_fileType == Hdf5FileType.APT2_RESULT))
                {
                    base.Close();
                    result = false;
                }
            }

            return result;
        }

        protected override bool RetrieveParameter(string key, ref object value,string groupName="")
        {
            value = null;
            if (_parameters != null)
            {
                foreach(KeyValuePair<string, string> p in _parameters)
                {
                    if (p.Key == key)
                    {
                        value = p.Value;
                        return true;
                    }
                }
            }

            return false;
        }

        public override List<KeyValuePair<string,string>> GetAllParameters(string groupName="")
        {
            return _parameters;
        }

        /// <summary>
        /// Each row's cell in column col is trimmed of '#' and '%' at both ends and split on '=',
        /// and only cells with exactly one '=' are kept. "#gain=2.5%" gives ("gain", "2.5"), while
        /// "a=b=c" splits into three parts and is dropped. Keys and values keep any spaces.
        /// </summary>
        protected void ParseReferenceModelFileParameterTable(DataTable dt,int col, ref List<KeyValuePair<string, string>> parameters)
        {
            foreach (DataRow dr in dt.Rows)
            {
                if (dr[col] != null)
                {
                    string [] p = dr[col].ToString().Trim(new char[]{'#','%'}).Split(new char[]{'='});
                    if (p.Length == 2)
                    parameters.Add(new KeyValuePair<string,string>(p[0],p[1]));
                }
            }
        }

        /// <summary>
        /// Older layout: every dataset directly under the "Parameters" group is read in child
        /// order, and its first column is parsed.
        /// </summary>
        protected void ReadHeaderParameterFromApt1()
        {
            _parameters = new List<KeyValuePair<string, string>>();
            GroupInfo gi = HasGroup("Parameters");
            if ((gi != null) && (gi.Children != null))
            {
                foreach (GroupInfo dgi in gi.Children)
                {
                    if (dgi.TypeInString.ToLower() == "dataset")
                    {
                        DataTable dt =  ReadDataSet(dgi.Location,dgi.Name);
                        ParseReferenceModelFileParameterTable(dt,0,ref _parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Newer layout: "Parameters" is a single dataset, and only its column named "Parameter" is
        /// parsed; without that column the list stays empty.
        /// </summary>
        protected void ReadHeaderParameterFromApt2()
        {
            _parameters = new List<KeyValuePair<string, string>>();
            GroupInfo gi = HasGroup("Parameters");
            if ((gi != null) && (gi.TypeInString.ToLower() == "dataset"))
            {
                DataTable dt = ReadDataSet(gi.Location, gi.Name);
                int col = dt.Columns.IndexOf("Parameter");
                if (col >= 0)
                {
                    ParseReferenceModelFileParameterTable(dt, col, ref _parameters);
                }
            }
        }

        #endregion Protected methods
    }
}
