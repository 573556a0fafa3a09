/*
 * Extends the general detector dependency to handle the first change of one trace's detector. It
 * turns that trace's detector auto and trace math off, and replaces the CISPR and demod detectors
 * with peak while setting the matching EMC standard. It then runs the base peak/pit adjustment
 * inside a detector change set.
 */
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.GPSA.Rules;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    public class DetectorDepInfo : Agilent.SA.GPSA.Deps.DetectorDepInfo
    {
        public DetectorDepInfo(IDataDictionary info)
            : base(info)
        {
        }

        public override void ElementFirstChanged(int indexThatChanged)
        {
            // A change that arrives while _constraining is set leaves auto, trace math, detector
            // and standard untouched.
            if (_constraining)
            {
                return;
            }
            _auto[indexThatChanged].Value = false;
            _traceMath[indexThatChanged].Value = TraceMathMode.OFF;
            Detector whichDet = (Detector) (_det[indexThatChanged].Value);
            // For emi modes, we have to set detector back to peak
            if (whichDet == Detector.CispresDet)
            {
                _det[indexThatChanged].Value = Detector.Peak;
                IEnumParameter emcStandard = _data.SafeGet<IEnumParameter>(Names.EmcStandard);
                emcStandard.Value = EmcStandard.Cispr;
            }
                // For demod, we have to set detector back to peak
            else if (whichDet == Detector.DemodDet)
            {
                _det[indexThatChanged].Value = Detector.Peak;
                IEnumParameter emcStandard = _data.SafeGet<IEnumParameter>(Names.EmcStandard);
                emcStandard.Value = EmcStandard.Mil;
                _det[indexThatChanged].Value = Detector.Peak;
            }
            // StartDetChangeSet and ApplyDetChangeSet wrap the peak/pit adjustment, so any
            // detector changes it makes are applied together.
            StartDetChangeSet();
            base.PeakPitAdjust();
            ApplyDetChangeSet(true);
            // The detector is read again after the adjustment, so if it is now an EMI detector the
            // standard becomes Cispr. This can replace the Mil standard set above for demod.
            if (DetectorRule.IsEmi((Detector) (_det[indexThatChanged].Value)))
            {
                IEnumParameter emcStandard = _data.SafeGet<IEnumParameter>(Names.EmcStandard);
                emcStandard.Value = EmcStandard.Cispr;
            }
        }
    }
}
