/*
 * Collects copy-number QC values for one plate as parallel string lists, appending one entry each
 * time an Update method is called, and answers counts from them afterwards. Matching is by
 * substring: an entry containing "1" or "yes" marks a chosen control, and entries containing "yes"
 * or "no" mark QC passes and failures. GetNumberofControlsFailingCNQC pairs ControlchosenList with
 * CNpassesQCList by position, so both must be filled in the same sample order. The two tuning
 * getters report only the first value stored.
 */
using System.Collections.Generic;
using System.Linq;

namespace AxiomAPTAnalysisBL
{
    internal class CNQCInfo
    {
        public string PlateBarcode;
        List<string> inputCelList = new List<string>();
        List<string> ControlchosenList = new List<string>();
        List<string> MAPDList = new List<string>();
        List<string> CNpassesMAPDList = new List<string>();
        List<string> WavinessSDList = new List<string>();
        List<string> CNpassesWavinessSDList = new List<string>();
        List<string> CNpassesQCList = new List<string>();
        List<string> ControlusedList = new List<string>();
        List<string> NumberofcontrolsforCNtuningList = new List<string>();
        List<string> CNtunedusingcontrolsList = new List<string>();


        /// <summary>
        /// Counts entries that contain cmpWith anywhere in the string, not only exact matches, so
        /// "yes" also counts an entry such as "yes (tuned)".
        /// </summary>
        private int SearchListforstr(List<string> curList, string cmpWith)
        {
            return curList.Where(x => x.Contains(cmpWith)).ToList().Count();
        }

        public void UpdateSampleInfo(string sampleIn)
        {
            inputCelList.Add(sampleIn);
        }

        public void UpdateControlchosenInfo(string Controlchosen)
        {
            ControlchosenList.Add(Controlchosen);
        }

        public void UpdateMAPDInfo(string MAPD)
        {
            MAPDList.Add(MAPD);
        }

        public void UpdateCNpassesMAPDInfo(string CNpassesMAPD)
        {
            CNpassesMAPDList.Add(CNpassesMAPD);
        }
        public void UpdateWavinessSDInfo(string WavinessSD)
        {
            WavinessSDList.Add(WavinessSD);
        }

        public void UpdateCNpassesWavinessSDInfo(string CNpassesWavinessSD)
        {
            CNpassesWavinessSDList.Add(CNpassesWavinessSD);
        }

        public void UpdateCNpassesQCInfo(string CNpassesQC)
        {
            CNpassesQCList.Add(CNpassesQC);
        }

        public void UpdateControlusedInfo(string Controlused)
        {
            ControlusedList.Add(Controlused);
        }

        public void UpdateNumberofcontrolsforCNtuningInfo(string NumberofcontrolsforCNtuning)
        {
            NumberofcontrolsforCNtuningList.Add(NumberofcontrolsforCNtuning);
        }

        public void UpdateCNtunedusingcontrolsInfo(string CNtunedusingcontrols)
        {
            CNtunedusingcontrolsList.Add(CNtunedusingcontrols);
        }

        public int GetNumOfSamples()
        {
            return inputCelList.Count();
        }

        /// <summary>
        /// Counts a sample as an analysed control when its entry contains "1" or "yes"; for
        /// example, entries "1", "0" and "yes" give 2.
        /// </summary>
        public int GetNumOfControlAnalyzed()
        {
            int numOfControlAnalyzed = 0;

            for (int i = 0; i < ControlchosenList.Count; i++)
            {
                if (ControlchosenList[i].Contains("1") == true || ControlchosenList[i].Contains("yes") == true)
                {
                    numOfControlAnalyzed++;
                }
            }

            return numOfControlAnalyzed;
        }

        public int GetNumberofControlsFailingCNQC()
        {
            int numOfControlsfailingCNQC = 0;

            // Index i is used in both lists, so CNpassesQCList must have an entry for every index
            // of ControlchosenList, or the lookup throws ArgumentOutOfRangeException.
            for (int i = 0; i < ControlchosenList.Count; i++)
            {
                if (ControlchosenList[i].Contains("1") == true || ControlchosenList[i].Contains("yes") == true)
                {
                    if (CNpassesQCList[i].Contains("no") == true)
                    {
                        numOfControlsfailingCNQC++;
                    }
                }
            }

            return numOfControlsfailingCNQC;
        }

        /// <summary>
        /// An entry containing neither "yes" nor "no" is counted by neither method, so passing plus
        /// failing can be fewer than GetNumOfSamples.
        /// </summary>
        public int GetNumOfSamplesPassingCNQC()
        {
            return SearchListforstr(CNpassesQCList, "yes");
        }

        public int GetNumOfSamplesfailingCNQC()
        {
            return SearchListforstr(CNpassesQCList, "no");
        }

        /// <summary>
        /// Returns only the first value recorded, so later updates have no effect here; an empty
        /// string means nothing was recorded.
        /// </summary>
        public string GetNumOfNumberofcontrolsforCNtunings()
        {
            if (NumberofcontrolsforCNtuningList.Count > 0)
            {
                return NumberofcontrolsforCNtuningList[0];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Follows the same first-entry rule as GetNumOfNumberofcontrolsforCNtunings and returns an
        /// empty string when the list is empty.
        /// </summary>
        public string GetCNtunedusingcontrols()
        {
            if (CNtunedusingcontrolsList.Count > 0)
            {
                return CNtunedusingcontrolsList[0];
            }
            else
            {
                return string.Empty;
            }
        }

    }
}
