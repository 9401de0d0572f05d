/*
 * Resolves array types and their library data by array name or package name: paths, category,
 * annotation files, analysis XMLs, default analysis configurations and allele-translation file
 * lists. Most lookups come in pairs, one keyed by array name and one by package name.
 * GetAnalysisXMLs filters by a file pattern that defaults to "*.AxiomGT1.apt2.xml", with an
 * optional analysis name.
 */
using System.Collections.Generic;

namespace DataAccess.Services
{
    public interface ILibraryService
    {
        string GetPathByName(string arrayTypeName);
        string GetPathByPackage(string name);

        string GetArrayCategoryByArrayName(string name);

        string GetAnnotationFile(IAnalysisResult analysisResult);
        string GetAnnotationFile(string arrayTypePackageName, string arrayTypeName);
        bool CheckAnnotationFile(string annotationFile, IAnalysisResult analysisResult);

        IArrayType GetArrayByPackage(string name);

        IArrayType GetArrayByArrayName(string name);

        IEnumerable<IArrayType> GetArrayTypes();

        IEnumerable<APTAnalysisXML> GetAnalysisXMLs(IArrayType arrayType, string exts = "*.AxiomGT1.apt2.xml", string analysisName = null);
        IEnumerable<APTAnalysisXML> GetCnAnalysisXMLs(IArrayType arrayType);

        IEnumerable<Configuration.AnalysisConfiguration> GetDefaultAnalysisConfigs(IArrayType arrayType);

        IEnumerable<string> GetAlleleTranslationAnnotations(string package);
        IEnumerable<string> GetAlleleTranslationTranslations(string package);
        IEnumerable<string> GetAlleleTranslationMetabolizers(string package);
    }
}
