/*
 * Checks the Nexus export settings before the export runs. It first makes sure the output folder
 * can be listed. It then builds the export file path for each sample to be exported and asks the
 * user once whether to overwrite as soon as one of those files already exists. The settings come
 * from the DataContext, which must be a NexusExportVm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using DataAccess.Services;

namespace AGATHA_ResultViews.FormatResults.NexusExport
{
    /// <summary>
    /// Interaction logic for NexusExportView.xaml
    /// </summary>
    public partial class NexusExportView : UserControl, IValidateDialog
    {
        private NexusExportVm Vm
        {
            get { return DataContext as NexusExportVm; }
            set { DataContext = value; }
        }

        public NexusExportView()
        {
            InitializeComponent();
        }

        public bool Validate(out string error)
        {
            error = null;

            try
            {
                // Listing the folder only serves as a probe. A missing or unreadable folder
                // throws, and the exception message becomes the error.
                System.IO.Directory.GetFiles(Vm.OutputFolder.Value).ToList();
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }

            // Checks every sample by default, or only the selected ones when that option is on.
            IEnumerable<string> tocheck = Vm.SampleTableVM.FullCollection.Select(i => i.ID);
            if (Vm.ExportSelectedSamplesOnly)
            {
                tocheck = Vm.SampleTableVM.FullCollection.Where(s => s.IsSelected).Select(i => i.ID);
            }


            foreach (var sample in tocheck)
            {
                string path;
                if (Vm.IsExportUseAltSampleNames)
                {
                    // Takes the first column whose key starts with the alternate-name prefix. If
                    // there is none, n stays empty and the file name is just the suffix.
                    var valretriever = Vm.SampleTableVM.AllColumns
                        .Where(c => c.ColumnKey.StartsWith("sample_attribute_Alternate Sample Name"))
                        .Select(c => c.GetStringValueRetriever())
                        .FirstOrDefault();
                    string n = "";
                    valretriever?.TryGetValue(Vm.SampleTableVM.FullCollection.FirstOrDefault(s => s.ID == sample), out n);
                    path = System.IO.Path.Combine(Vm.OutputFolder.Value, n + ".nexus.cnv.txt");
                }
                else
                {
                    // Drops the last four characters of the ID, so "S1.txt" gives
                    // "S1.nexus.cnv.txt".
                    path = System.IO.Path.Combine(Vm.OutputFolder.Value, sample.Remove(sample.Length - 4) + ".nexus.cnv.txt");
                }
                if (System.IO.File.Exists(path))
                {
                    if (!Vm.GetDialogService().ShowMessage("One or more existing export files will be overwritten. Do you want continue?",
                        "Warning", DialogButtons.YesNo, false))
                    {
                        error = "Warning: Export aborted by user. Please change output folder.";
                        return false;
                    }
                    // One confirmation covers every file, so the remaining samples are not
                    // checked.
                    return true;
                }
            }

            return true;
        }
    }
}
