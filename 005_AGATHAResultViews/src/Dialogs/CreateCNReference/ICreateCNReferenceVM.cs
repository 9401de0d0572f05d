/*
 * Declares state for creating a CN reference: output names and folder, passed or selected row
 * choices, validation with an error text, and CEL file lists from sample infos.
 */
using System.Collections.Generic;
using DataAccess;

namespace AGATHA_ResultViews.Dialogs.CreateCNReference
{
    public interface ICreateCNReferenceVM
    {
        string OutputName { get; set; }
        string OutputFolder { get; set; }
        string CNOutputName { get; set; }
        bool TakePassedRows { get; set; }
        bool TakeSelectedRows { get; set; }

        bool Validate(out string error);
        IEnumerable<string> GetFullCelFileList(IEnumerable<SampleInfo> sampleInfos);

        IEnumerable<string> GetCelFiles(IEnumerable<SampleInfo> sampleInfos);
    }
}
