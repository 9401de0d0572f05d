using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Constants;
using DataAccess.Services;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// The analysis options kept outside the analysis configuration files: the rare-het adjustment
    /// (RVC) and plate normalization checkboxes of the probeset_genotyping step, stored per array
    /// type in the current profile, and the template analysis files (rvc-template.json in the
    /// application folder) that every configuration gets.
    /// </summary>
    public static class ExternalAnalysisConfiguration
    {
        private const string GENOTYPING_STEP = "probeset_genotyping";
        private const string RVC_SETTING = "external." + ParameterKeys.do_rare_het_adjustment;
        private const string PLATE_NORM_SETTING = "external." + ParameterKeys.do_plate_norm;

        /// <summary>
        /// The rare-het adjustment needs the array type's annotation file; without it, or without a
        /// stored choice, it is off.
        /// </summary>
        public static bool RVCEnabled(IConfigurationService configService, string arrayTypeName, string annotationFile)
        {
            if (string.IsNullOrEmpty(annotationFile) || !File.Exists(annotationFile)) return false;
            return GetBool(configService.GetCurrentProfileSetting(RVC_SETTING, arrayTypeName));
        }

        public static bool PlateNormEnabled(IConfigurationService configService, string arrayTypeName)
        {
            return GetBool(configService.GetCurrentProfileSetting(PLATE_NORM_SETTING, arrayTypeName));
        }

        /// <summary>
        /// Adds to each configuration the template's analysis files that its step of the same name
        /// lacks (by name), then hands every analysis file of every step to adjust. A missing or
        /// unreadable template adds nothing. Null configurations are passed on as they are.
        /// </summary>
        public static IEnumerable<AnalysisConfiguration> AddAnalysisFiles(IEnumerable<AnalysisConfiguration> configs, string templatePath,
            Action<string, AnalysisFile> adjust)
        {
            AnalysisConfiguration template = null;
            if (!string.IsNullOrEmpty(templatePath) && File.Exists(templatePath))
                AnalysisConfiguration.TryRead(templatePath, out template);

            var result = configs.ToList();
            foreach (var config in result.Where(c => c?.Steps != null))
            {
                foreach (var step in config.Steps)
                {
                    if (step.AnalysisFiles == null) step.AnalysisFiles = new List<AnalysisFile>();
                    var templateStep = template?.Steps?.FirstOrDefault(s => s.Name.Equals(step.Name, StringComparison.OrdinalIgnoreCase));
                    if (templateStep?.AnalysisFiles != null)
                    {
                        foreach (var file in templateStep.AnalysisFiles)
                        {
                            if (step.AnalysisFiles.Any(f => f.Name.Equals(file.Name, StringComparison.OrdinalIgnoreCase))) continue;
                            step.AnalysisFiles.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<AnalysisFile>(Newtonsoft.Json.JsonConvert.SerializeObject(file)));
                        }
                    }

                    foreach (var file in step.AnalysisFiles)
                    {
                        adjust?.Invoke(step.Name, file);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Stores the rare-het adjustment and plate normalization choices of the configuration's
        /// probeset_genotyping step for the array type; a choice the configuration lacks is left
        /// as stored.
        /// </summary>
        public static void SaveCurrentSettings(IConfigurationService configService, IAnalysisConfiguration config, string arrayTypeName)
        {
            var step = config?.Steps?.FirstOrDefault(s => s.Name.Equals(GENOTYPING_STEP, StringComparison.OrdinalIgnoreCase));
            if (step?.AnalysisFiles == null) return;

            var rvc = step.AnalysisFiles.FirstOrDefault(f => f.Name.Equals(ParameterKeys.do_rare_het_adjustment, StringComparison.OrdinalIgnoreCase));
            if (rvc != null) configService.SetCurrentProfileSetting(RVC_SETTING, rvc.IsChecked.ToString(), arrayTypeName);

            var plateNorm = step.AnalysisFiles.FirstOrDefault(f => f.Name.Equals(ParameterKeys.do_plate_norm, StringComparison.OrdinalIgnoreCase));
            if (plateNorm != null) configService.SetCurrentProfileSetting(PLATE_NORM_SETTING, plateNorm.IsChecked.ToString(), arrayTypeName);
        }

        private static bool GetBool(string value)
        {
            bool result;
            return bool.TryParse(value, out result) && result;
        }
    }
}
