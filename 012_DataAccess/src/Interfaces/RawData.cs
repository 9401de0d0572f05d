/*
 * Per-sample values for one probeset: log ratio, strength, confidence, allele signals, and a call
 * byte that Call turns into text through a shared lookup map.
 */
using System;
using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    public struct RawData
    {
        public float LogRatio;
        public float Strength;
        public float Confidence;
        public readonly float[] allelesSignals;

        public readonly sbyte CallByte;

        public string Call
        {
            // Reads Item1 of the map entry for CallByte; a byte with no entry throws
            // KeyNotFoundException.
            get { return _callMap[CallByte].Item1; }
        }

        private readonly IReadOnlyDictionary<sbyte, Tuple<string, sbyte>> _callMap;

        public RawData(float logRatio, float strength, sbyte call, float confidence, float[] alleles, System.Collections.Generic.IReadOnlyDictionary<sbyte, Tuple<string, sbyte>> callMap)
        {
            _callMap = callMap;
            LogRatio = logRatio;
            Strength = strength;
            Confidence = confidence;
            CallByte = call;
            allelesSignals = null;
            if (alleles == null)
                return;
            // The alleles array is copied, so later changes by the caller do not show here; the
            // call map is kept by reference.
            allelesSignals = new float[alleles.Length];

            Array.Copy(alleles, allelesSignals, alleles.Length);
        }
    }
}
