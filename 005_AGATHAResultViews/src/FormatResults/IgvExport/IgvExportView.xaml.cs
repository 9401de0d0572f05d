/*
 * Code-behind for an IGV export view that checks the settings held in its view model and reports a
 * failure through an out error message. Validate first confirms the output folder can be listed,
 * then requires at least one checked parameter, and, when a file prefix is set, maps each checked
 * parameter name to a file suffix to find files that would be overwritten, asking the user at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_ResultViews.FormatResults.IgvExport
{
    /// <summary>
    /// Interaction logic for IgvExportView.xaml
    /// </summary>
    public partial class IgvExportView : UserControl, IValidateDialog
    {
        /// <summary>
        /// Returns null when the DataContext is not an IgvExportVm.
        /// </summary>
        private IgvExportVm Vm
        {
            get { return DataContext as IgvExportVm; }
            set { DataContext = value; }
        }

        public IgvExportView()
        {
            InitializeComponent();
        }

        public bool Validate(out string error)
        {
            error = null;
            //test if output directory exists
            try
            {
                // Listing the files throws when the folder is missing or cannot be read; that
                // exception's message becomes the error.
                Directory.GetFiles(Vm.OutputFolder.Value).ToList();
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }

            //test parameters
            if (Vm.Parameters.Count(x => x.IsChecked) == 0)
            {
                error = "Warning: Please select at least one parameter";
                return false;
            }

            //overwriting test

            // initialize dictionary
            if (!string.IsNullOrEmpty(Vm.OutputFilePrefix.Value))
            {
                // Example: prefix "s1" with "--igv-export-seg-cn" checked gives the file
                // "s1_cn.seg" in the output folder.
                var parameters = new Dictionary<string, string>
                {
                    {"--igv-export-cnv-baf", "_cnv_baf.cn"},
                    {"--igv-export-cnv-log2ratio", "_cnv_log2ratio.cn" },
                    {"--igv-export-cnv-copynumber", "_cnv_cn.cn"},
                    {"--igv-export-cnv-smooth-signal", "_cnv_smooth_signal.cn"},
                    {"--igv-export-seg-loh", "_loh.seg" },
                    {"--igv-export-seg-cn", "_cn.seg" },
                    {"--igv-export-sample-attributes", "_sampleattributes.txt" }
                };
                foreach (var selectedExportedFile in Vm.Parameters.Where(param => param.IsChecked).Select(param => param.Name))
                {
                    if (File.Exists(Path.Combine(Vm.OutputFolder.Value, Vm.OutputFilePrefix.Value + parameters[selectedExportedFile])))
                    {
                        // OK ends the check for the remaining files and validation passes; Cancel
                        // fails validation.
                        if (Vm.GetDialogService().ShowMessage("One or more existing export files will be overwritten. Do you want continue?", "Warning", DialogButtons.OKCancel, false))
                        {
                            break;
                        }
                        //canceled
                        error = "Warning: Export aborted by user. Please change output folder.";
                        return false;
                    }
                }
            }
            // Also reached when the prefix is empty, which skips the overwrite check.
            return true;
        }
    }
}
