/*
 * Gathers plate-level QC results and derives a plate status from them. Per-sample dish QC and
 * call-rate values are stored in dictionaries keyed by sample, and the first value for a key is
 * kept. InitplateQCInfo must run first because SetplatePassedInfo and
 * CalculatepercentOKSamplesForPlate read inputCelList. CalculateAvgCallRateForPlate should run
 * before SetplatePassedInfo, since a zero average call rate makes the plate fail unless the
 * zero-threshold flag is set.
 */
using System.Collections.Generic;
using System.Linq;

namespace AxiomAPTAnalysisBL
{
    internal class PlateQCInfo
    {
        public List<string> inputCelList;
        public Dictionary<string, float> failedDishQCList = new Dictionary<string, float>();
        public Dictionary<string, float> PassedDishQCList = new Dictionary<string, float>();
        public Dictionary<string, float> failedCallRateList = new Dictionary<string, float>();
        public Dictionary<string, float> PassedCallRateList = new Dictionary<string, float>();
        public Dictionary<string, float> failedAvgCallRateList = new Dictionary<string, float>();
        public float avgCallRate;
        public float percentOKSamples;
        /// <summary>
        /// Starts true and changes only through Setcontrols_in_normal_wells.
        /// </summary>
        bool controls_in_normal_wells = true;
        int number_of_controls_found = default(int);

        /// <summary>
        /// The status stays "not available" until SetplatePassedInfo finds a complete sample count.
        /// </summary>
        private string PlateStatus = Properties.Resources.PlateStatusNotAvailable;
       /// <summary>
        /// This method initializes the plateQC info class.
        /// </summary>
        /// <param name="plateCelListIn"></param>
        public void InitplateQCInfo(List<string> plateCelListIn)
        {
            this.inputCelList = plateCelListIn;
            this.PlateStatus = Properties.Resources.PlateStatusNotAvailable;
        }

        public void Setcontrols_in_normal_wells(bool controls_in_normal_wellsIn)
        {
            controls_in_normal_wells = controls_in_normal_wellsIn;
        }

        public bool Getcontrols_in_normal_wellsInfo()
        {
            return controls_in_normal_wells;
        }

        public void SetNumberofcontrolsfound(int numberofcontrolsfoundIn)
        {
            number_of_controls_found = numberofcontrolsfoundIn;
        }

        public int GetNumberofcontrolsfoundInfo()
        {
            return number_of_controls_found;
        }

        /// <summary>
        /// Checks for the final QC metric pass to determine the pipeline is successfull
        /// </summary>
        /// <param name="platePassedIn"></param>
        public void SetplatePassedInfo(bool platePassedIn, bool isSuitCase, bool zeroAvgCallRateThreshold =false)
        {
            // In suitcase mode, completeness is judged by how many samples received a dish QC
            // result. Otherwise count equals inputCelList.Count, so the comparison below always
            // succeeds.
            int count;
            if(isSuitCase==true)
            {
                   count =failedDishQCList.Count + PassedDishQCList.Count;
            }
            else
            {
                   count =inputCelList.Count;
            }
            // Example: with 96 CEL files in suitcase mode but only 94 dish QC entries, the status
            // becomes not available rather than passed or failed.
            if (this.inputCelList.Count == count)
            {
                // The zero-threshold flag gives a pass whatever platePassedIn and avgCallRate are.
                if (zeroAvgCallRateThreshold)
                {
                    this.PlateStatus = Properties.Resources.PlateStatusPassed;
                }
                else if (platePassedIn == true && avgCallRate != 0)
                {
                    this.PlateStatus = Properties.Resources.PlateStatusPassed;
                }
                else
                {
                    this.PlateStatus = Properties.Resources.PlateStatusFailed;
                }
            }
            else
            {
                this.PlateStatus = Properties.Resources.PlateStatusNotAvailable;
            }
        }

        public string GetplatePassedInfo()
        {
            return this.PlateStatus;
        }

        /// <summary>
        /// This method updates the failed dish QC list
        /// </summary>
        /// <param name="failedDishQCCelIn"></param>
        public void SetFailedDishQCInfo(string failedDishQCCelIn, float dishQC)
        {
            // A sample that is already present is ignored, so the first dish QC value recorded for
            // it is the one kept.
            if (!failedDishQCList.ContainsKey(failedDishQCCelIn))
            {
                failedDishQCList.Add(failedDishQCCelIn, dishQC);
            }
        }

        /// <summary>
        /// This method updates the failed call rate list
        /// </summary>
        /// <param name="failedCallRateCelIn"></param>
        public void SetfailedCallRateInfo(string failedCallRateCelIn, float callrate)
        {
            // Like the dish QC setters, a repeated sample keeps its first call rate.
            if (!failedCallRateList.ContainsKey(failedCallRateCelIn))
            {
                failedCallRateList.Add(failedCallRateCelIn, callrate);
            }
        }

        /// <summary>
        /// This method updates the failed average call rate list
        /// </summary>
        /// <param name="failedAvgCallRateCelIn"></param>
        /// <param name="callrate"></param>
        public void SetfailedAvgCallRateInfo(string failedAvgCallRateCelIn, float callrate)
        {
            if (!failedAvgCallRateList.ContainsKey(failedAvgCallRateCelIn))
            {
                failedAvgCallRateList.Add(failedAvgCallRateCelIn, callrate);
            }
        }

        /// <summary>
        /// This method updates the Passed dish QC list
        /// </summary>
        /// <param name="PassedDishQCCelIn"></param>
        public void SePassedDishQCInfo(string PassedDishQCCelIn, float DishQC)
        {
            // A sample can be in both PassedDishQCList and failedDishQCList, because each
            // dictionary checks only its own keys.
            if (!PassedDishQCList.ContainsKey(PassedDishQCCelIn))
            {
                PassedDishQCList.Add(PassedDishQCCelIn, DishQC);
            }
        }

        /// <summary>
        /// This method updates the passed call rate list
        /// </summary>
        /// <param name="PassedCallRateCelIn"></param>
        public void SetPassedCallRateInfo(string PassedCallRateCelIn, float callrate)
        {
            if (!PassedCallRateList.ContainsKey(PassedCallRateCelIn))
            {
                PassedCallRateList.Add(PassedCallRateCelIn, callrate);
            }
        }

        /// <summary>
        /// This method calculates the avg call rate for the plate
        /// </summary>
        public void CalculateAvgCallRateForPlate()
        {
            // The average uses only samples in PassedCallRateList; for example, call rates 99.0
            // and 97.0 give 98.0. With no passing samples the average is 0.
            float AvgCallRate = 0;
            foreach (KeyValuePair<string, float> entry in PassedCallRateList)
            {
                AvgCallRate += entry.Value;
            }

            if (PassedCallRateList.Count > 0)
            {
                this.avgCallRate = AvgCallRate / PassedCallRateList.Count;
            }
            else
            {
                this.avgCallRate = 0;
            }
        }
        /// <summary>
        /// This method calculates the percentage of samples pass rate
        /// </summary>
        public void CalculatepercentOKSamplesForPlate()
        {
            this.percentOKSamples = 0;

            if (this.inputCelList.Count > 0)
            {
                // Samples that passed call rate but failed the average call-rate check are
                // subtracted from the passing count.
                int numPassedSamples = PassedCallRateList.Count - failedAvgCallRateList.Count;// count of passedCallRate dish samples
                // The denominator is every sample with a dish QC result, not the number of CEL
                // files.
                int numDishQCSamples = PassedDishQCList.Count() + failedDishQCList.Count();// count of total dish samples
                if (numDishQCSamples > 0)
                {
                    // Example: 90 passed call rate, 2 failed average call rate, and 95 plus 5 dish
                    // QC entries give 88 / 100 * 100 = 88 percent.
                    this.percentOKSamples = ((float)numPassedSamples / (float)numDishQCSamples) * 100;
                }
                else
                {
                    this.percentOKSamples = 0;
                }
            }
            else
            {
                this.percentOKSamples = 0;
            }
        }
    }
}
