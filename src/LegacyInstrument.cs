/*
 * Maps a legacy instrument name to a fixed set of per-model limits and tables, then applies them
 * to the named parameters of an IDataDictionary. Setting Instrument parses the first run of digits
 * in the name and fills the private default, range and band fields. It then rebuilds the static
 * RBW and VBW providers and the per-instance ratio providers through InitRbwTables and
 * InitVbwRbwTables. SetupInstrument, SetupRbwVbw, SetupRbwAutoMan and SetupSweepTimeRules read
 * those fields and write ranges, defaults, step, knob and entry providers onto parameters, so
 * Instrument must be set first (the constructor does it). SetupRbwVbw calls SetupRbwAutoMan on its
 * legacy-table branch, and both branch on the LegacyFreqLimits parameter. The public static fields
 * and providers are shared by every instance, so each matched model set through Instrument
 * replaces them for all instances.
 */
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.SpanGroup;
using Agilent.SA.Measurements;
using Agilent.SA.Types;
using Keysight.Ccl.Api.UI;
using Keysight.SA.AppCommon;
using Keysight.SA.Data;
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Agilent.SA.Rlbc.Properties;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Rlbc.Step;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// This class is responsible for instrument specific information such as scpi commands, available
    /// scpi commands, and values for available settings.
    /// </summary>
    public class LegacyInstrument
    {
        #region private Values
        /// <summary>
        /// Upper-cased copy of the name given to Instrument. SetupSweepTimeRules parses its digits
        /// again, so it must be non-null before that call.
        /// </summary>
        private string m_instrument;
        /// <summary>
        /// Created in the constructor from the same dictionary and registered with a
        /// StateFactoryManager there. It is exposed read-only through State.
        /// </summary>
        private readonly InstrumentState m_state;
        /// <summary>
        /// The dictionary passed to the constructor; its Parent is handed to the
        /// StateFactoryManager. The Setup methods work on their own dictionary argument, not on
        /// this field.
        /// </summary>
        private readonly IDataDictionary m_parms;

        /// <summary>Default RBW to VBW ratio.</summary>
        private double m_defRbwVbw;

        /// <summary>
        /// Default span to RBW ratio.
        /// </summary>
        private double m_defRbrRatio;

        /// <summary>Default display line level.</summary>
        private double m_defDisplayLine;

        /// <summary>Default VBW value.</summary>
        private double m_defVbw;

        /// <summary>Default RBW value.</summary>
        private double m_defRbw;

        /// <summary>Minimum VBW value.</summary>
        private double m_vbwMin;

        /// <summary>Maximum VBW value.</summary>
        private double m_vbwMax;

        /// <summary>Minimum RBW value.</summary>
        private double m_rbwMin;

        /// <summary>Maximum RBW value.</summary>
        private double m_rbwMax;

        /// <summary>Minimum RBW to VBW ratio.</summary>
        private double m_rbwVbwMin;

        /// <summary>Maximum RBW to VBW ratio.</summary>
        private double m_rbwVbwMax;

        /// <summary>Minimum RBW to Span ratio.</summary>
        private double m_rbwSpanMin;

        /// <summary>Maximum RBW to Span ratio.</summary>
        private double m_rbwSpanMax;
        #endregion 

        #region public
        /// <summary>
        /// The variable that stores the center frequency
        /// </summary>
        public static double CenterFrequencyRlc;
        /// <summary>
        /// The variable that stores the max center freqiuency
        /// </summary>
        public static double MaxCenterFrequencyRlc;
        /// <summary>
        /// The variable that stores the min center freqiuency
        /// </summary>
        public static double MinCenterFrequencyRlc;
        /// <summary>
        /// The variable that stores start frequency
        /// </summary>
        public static double StartFrequencyRlc;
        /// <summary>
        /// The variable that stores max start frequency
        /// </summary>
        public static double MaxStartFrequencyRlc;
        /// <summary>
        /// The variable that stores min start frequency
        /// </summary>
        public static double MinStartFrequencyRlc;
        /// <summary>
        /// The variable that stores stop frequency
        /// </summary>
        public static double StopFrequencyRlc;
        /// <summary>
        /// The variable that stores max stop frequency
        /// </summary>
        public static double MaxStopFrequencyRlc;
        /// <summary>
        /// The variable that stores min stop frequency
        /// </summary>
        public static double MinStopFrequencyRlc;
        /// <summary>
        /// The variable that stores the gate delay
        /// </summary>
        public static double GateDelayRlc;
        /// <summary>
        /// The variable that stores the gate length
        /// </summary>
        public static double GateLengthRlc;

        /// <summary>
        /// The variable that stores the freq type
        /// </summary>
        public static Enum ExtFreqRefRlc;
        /// <summary>
        /// The variable that stores the base center freqiuency
        /// </summary>
        public static double CenterFrequencyBase;
        /// <summary>
        /// The variable that stores the base max center freqiuency
        /// </summary>
        public static double MaxCenterFrequencyBase;
        /// <summary>
        /// The variable that stores the base min center freqiuency
        /// </summary>
        public static double MinCenterFrequencyBase;
        /// <summary>
        /// The variable that stores base start frequency
        /// </summary>
        public static double StartFrequencyBase;
        /// <summary>
        /// The variable that stores base max start frequency
        /// </summary>
        public static double MaxStartFrequencyBase;
        /// <summary>
        /// The variable that stores base min start frequency
        /// </summary>
        public static double MinStartFrequencyBase;
        /// <summary>
        /// The variable that stores base stop frequency
        /// </summary>
        public static double StopFrequencyBase;
        /// <summary>
        /// The variable that stores base max stop frequency
        /// </summary>
        public static double MaxStopFrequencyBase;
        /// <summary>
        /// The variable that stores base min stop frequency
        /// </summary>
        public static double MinStopFrequencyBase;
        /// <summary>
        /// The variable that stores the base gate delay
        /// </summary>
        public static double GateDelayBase;
        /// <summary>
        /// The variable that stores the base gate length
        /// </summary>
        public static double GateLengthBase;

        /// <summary>
        /// The variable that stores the base freq type
        /// </summary>
        public static Enum ExtFreqRefBase;

        /// <summary>Path Control save/recall type.</summary>
        public static int UwPathCtrlSaveRecallType;
        #endregion

        #region Defaults

        // 8560Series Default Values
        /// <summary>Default span to RBW ratio mode.</summary>
        private bool m_defRbrValue;
        /// <summary>
        /// Default, maximum and minimum for the PeakThreshold parameter, set per model by
        /// Instrument and written by SetupInstrument. Numbers up to 8565 allow -200 to 30 with
        /// default -130; the others allow -100 to 0 with default -90.
        /// </summary>
        private double m_mkPkThreshDefault;
        private double m_mkpeakThreshMax;
        private double m_mkpeakThreshMin;
        /// <summary>
        /// Video Trigger Level range that SetupInstrument applies for every model: -220 to 30, with
        /// default 0 and a step of 10.
        /// </summary>
        private const int VideoTriggerLevelMax = 30;
        private const int VideoTriggerLevelMin = -220;
        /// <summary>
        /// Per-model tables filled by the Instrument setter: manual RBW values, VBW values, RBW/VBW
        /// ratios and RBW/Span ratios. Each must be ascending and non-empty, because the Init
        /// methods take the first element as the minimum and the last as the maximum.
        /// </summary>
        private double[] m_baseManRbwValues;
        private double[] m_baseVbwValues;
        private double[] m_baseRbwVbwValues;
        private double[] m_baseRbwSpanValues;

        /// <summary>Provider for RBW manual entry.</summary>
        public static INumericQuantizationProvider RbwValProvider;

        /// <summary>Provider for VBW manual entry.</summary>
        public static INumericQuantizationProvider VbwValProvider;

        /// <summary>Provider for RBW/VBW ratio manual entry.</summary>
        public static INumericQuantizationProvider RbwVbwValProvider;

        /// <summary>Provider for RBW/Span ratio manual entry.</summary>
        public static INumericQuantizationProvider RbwSpanValProvider;

        /// <summary>Provider for VBW RPG.</summary>
        public static INumericSequenceProvider VbwRpgProvider;

        /// <summary>Provider for RBW RPG.</summary>
        public static INumericSequenceProvider RbwRpgProvider;

        /// <summary>
        /// Provider for VBW step keys.
        /// </summary>
        public static INumericSequenceProvider VbwStepProvider;

        /// <summary>
        /// Provider for RBW step keys.
        /// </summary>
        public static INumericSequenceProvider RbwStepProvider;

        /// <summary>
        /// Ratio step and knob providers built by InitVbwRbwTables from the ratio tables. Unlike
        /// the RBW and VBW providers these belong to the instance, and SetupRbwVbw assigns them
        /// only on its legacy-table branch.
        /// </summary>
        private INumericSequenceProvider m_rbwVbwStepProvider;
        private INumericSequenceProvider m_rbwSpanStepProvider;
        private INumericSequenceProvider m_rbwVbwRpgProvider;
        private INumericSequenceProvider m_rbwSpanRpgProvider;
        // 8560Series Default Values END
        /// <summary>
        /// The minimum allowed span
        /// </summary>
        public static double MinimumSpan;
        #endregion

        #region properties
        /// <summary>
        /// Gets the low band minimum frequency.
        /// </summary>
        /// <value>
        /// The low band minimum frequency.
        /// </value>
        public double LowBandMinFreq { get; set; }

        /// <summary>
        /// Gets the low band maximum frequency.
        /// </summary>
        /// <value>
        /// The low band maximum frequency.
        /// </value>
        public double LowBandMaxFreq { get; set; }

        /// <summary>
        /// Gets the high band maximum frequency.
        /// </summary>
        /// <value>
        /// The high band maximum frequency.
        /// </value>
        public double HighBandMaxFreq { get; set; }
        /// <summary>
        /// Gets the instrument pst minimum frequency.
        /// </summary>
        /// <value>
        /// The instrument pst minimum frequency.
        /// </value>
        public double InstPstMinFreq { get; set; }
        /// <summary>
        /// Gets the Fc/F maximum.
        /// </summary>
        /// <value>
        /// The Fc/F maximum frequency.
        /// </value>
        public double FsFMax { get; set; }
        #endregion

        /// <summary>
        /// constructor for LegacyInstrument class.
        /// </summary>
        public LegacyInstrument(string instrument, IDataDictionary dd)
        {

            // m_parms must be assigned first, because the state object is built from it and its
            // Parent feeds the manager below. A null dictionary makes m_parms.Parent throw.
            m_parms = dd;
            m_state = new InstrumentState(m_parms);

            // Setting Instrument runs the whole model setup in the setter, so a new instance has
            // its tables, limits and static providers in place before any Setup method is called.
            // A name with no digits makes int.Parse throw.
            Instrument = instrument;
            // The manager lives only in this local, so the instance keeps no reference to it. The
            // state is added with the second argument true.
            var tempStateFactoryManager = new StateFactoryManager(m_parms.Parent, null);
            tempStateFactoryManager.Add(m_state, true);

        }

        /// <summary>
        /// Gets the instance of the current instrument state object.
        /// </summary>
        public InstrumentState State
        {
            get { return m_state; }
        }

        /// <summary>
        /// Gets or sets the current instrument.
        /// </summary>
        public string Instrument
        {
            get
            {
                return m_instrument;
            }
            set
            {
                // The stored name is upper-cased, but the digits are parsed from the value as
                // given; case does not change them. A null value throws here before anything is
                // stored.
                m_instrument = value.ToUpper();
                // Only the first run of digits counts: for "ab8563e" the match is "8563" and the
                // number is 8563. A run of digits too long for int throws OverflowException.
                int instrNum = int.Parse(Regex.Match(value, @"\d+").Groups[0].ToString());
                // Every number up to 8565 takes this branch, not only 8560 to 8565. A number below
                // 8560 matches none of the band cases below, so HighBandMaxFreq keeps its earlier
                // value (0 on a fresh instance) and FsFMax copies that.
                if (instrNum <= 8565)
                {
                    if (instrNum == 8560)
                        HighBandMaxFreq = 2.9e9;
                    else if (instrNum == 8561)
                        HighBandMaxFreq = 6.5e9;
                    else if (instrNum == 8562)
                        HighBandMaxFreq = 13.2e9;
                    else if (instrNum == 8563)
                        HighBandMaxFreq = 26.5e9;
                    else if (instrNum == 8564)
                        HighBandMaxFreq = 40.0e9;
                    else if (instrNum == 8565)
                        HighBandMaxFreq = 50.0e9;

                    // FsFMax copies the HighBandMaxFreq set just above, so the order of these
                    // lines matters. Both low band limits become -80e6 in one chained assignment.
                    // An InstPstMinFreq of 0 makes SetupInstrument's default start the greater of
                    // 0 and the database minimum.
                    Language = Languages.HP8560;
                    FsFMax = HighBandMaxFreq;
                    InstPstMinFreq = 0;
                    LowBandMaxFreq = LowBandMinFreq = -80e6;
                    MinimumSpan = 100;

                    // 601 sweep points. SetupInstrument pins the Sweep Points parameter to exactly
                    // this value and then disables it.
                    SweepPoints = 601;
                    PresetOnDeviceClear = true;
                    MinDisplayUnit = 0;
                    MaxDisplayUnit = 600;
                    OverrangeDisplayUnit = 610;
                    NumMarkers = 1;
                    //Min and max peak threshold
                    m_mkPkThreshDefault = -130;
                    m_mkpeakThreshMax = 30;
                    m_mkpeakThreshMin = -200;

                    //RBW
                    m_baseManRbwValues = new double[] { 
                    1, 3, 10, 30, 100, 300, 1000, 3000, 10000, 30000, 
                    100000, 300000, 1000000, 2000000, 
                    };
                    // SetupInstrument writes this as the default for both Resolution Band Width
                    // and Gaussian3dBRbw.
                    m_defRbw = 1e6;

                    //VBW
                    m_baseVbwValues = new double[109];
                    // Entries 0 to 99 hold 1 to 100 in steps of 1 (index 0 is 1, index 99 is 100).
                    // Entries 100 to 108 then jump from 300 up to 3e6, filling all 109 slots.
                    // InitVbwRbwTables takes 1 as the VBW minimum and 3e6 as the maximum.
                    for (int i = 0; i < 100; ++i)
                    {
                        m_baseVbwValues[i] = i + 1;
                    }

                    m_baseVbwValues[100] = 300;
                    m_baseVbwValues[101] = 1000;
                    m_baseVbwValues[102] = 3000;
                    m_baseVbwValues[103] = 10000;
                    m_baseVbwValues[104] = 30000;
                    m_baseVbwValues[105] = 100000;
                    m_baseVbwValues[106] = 300000;
                    m_baseVbwValues[107] = 1000000;
                    m_baseVbwValues[108] = 3000000;
                    m_defVbw = 1e6;

                    //RBW / VBW
                    m_baseRbwVbwValues = new[] { 0.003, 0.01, 0.03, 0.1, 0.3, 1, 3 };
                    // SetupInstrument writes this as the default of the Video Bandwidth Resolution
                    // Bandwidth Ratio parameter.
                    m_defRbwVbw = 1;

                    //RBW / Span
                    m_baseRbwSpanValues = new[] { 10.0, 20.0, 50.0, 100.0, 200.0, 500.0 };

                    // These three become the defaults of Span Rbw Ratio, DisplayLineValue and
                    // SpanRbwRatioMode in SetupInstrument.
                    m_defRbrRatio = 90.9;
                    m_defDisplayLine = 0;
                    m_defRbrValue = false;

                    //Init all NumericKeyEntry config
                    InitRbwTables();
                    // Both Init methods read the arrays assigned above, so they must stay after
                    // every table assignment in the branch. They also replace the static providers
                    // that all other instances share.
                    InitVbwRbwTables();

                    //Buffered response
                    BufferedResponse = false;
                }
                else if (instrNum == 8566)
                {
                    // The high band reaches 22e9 from an InstPstMinFreq of 2e9. With a database
                    // range of 0 to 26.5e9, SetupInstrument would default start to 2e9, stop to
                    // 22e9 and center to 12e9.
                    Language = Languages.HP8566B;
                    LowBandMinFreq = -990e6;         //-990MHz
                    // The low band maximum and FsFMax both become 2.5e9 through one chained
                    // assignment.
                    LowBandMaxFreq = FsFMax = 2.5e9;
                    InstPstMinFreq = 2e9;
                    HighBandMaxFreq = 22e9;
                    // A minimum span of 0 lets the stop frequency range in SetupInstrument begin
                    // at the same value as the start range.
                    MinimumSpan = 0;
                    m_defDisplayLine = -45;

                    // 1001 sweep points, with display units from 1 to 1001 and 1023 as overrange,
                    // and four markers instead of one.
                    SweepPoints = 1001;
                    PresetOnDeviceClear = true;
                    MinDisplayUnit = 1;
                    MaxDisplayUnit = 1001;
                    OverrangeDisplayUnit = 1023;
                    NumMarkers = 4;
                    m_mkPkThreshDefault = -90;

                    //Min and max peak threshold
                    m_mkpeakThreshMax = 0;
                    m_mkpeakThreshMin = -100;

                    //RBW
                    m_baseManRbwValues = new double[] { 
                    10, 30, 100, 300, 1000, 3000, 10000, 30000, 100000, 300000, 
                    1000000, 3000000,
                     };
                    m_defRbw = 3e6;

                    //VBW
                    m_baseVbwValues = new double[] { 
                     1, 3, 10, 30, 100, 300, 1000, 3000, 10000, 30000, 
                     100000, 300000, 1000000, 3000000, 
                    };
                    // This branch defaults VBW to 3e6 and the RBW/VBW ratio to 3. The 8568 branch
                    // uses the same tables but defaults to 1e6 and 0.3.
                    m_defVbw = 3e6;

                    //RBW / VBW
                    m_baseRbwVbwValues = new[] { 0.003, 0.01, 0.03, 0.1, 0.3, 1, 3, };
                    m_defRbwVbw = 3;

                    //RBW / Span
                    m_baseRbwSpanValues = new[] { 10.0, 20.0, 50.0, 100.0, 200.0, 500.0, };

                    m_defRbrRatio = 106;
                    m_mkPkThreshDefault = -90;
                    m_defRbrValue = false;

                    //Init all NumericKeyEntry config
                    InitRbwTables();
                    InitVbwRbwTables();

                    //Buffered response
                    BufferedResponse = true;
                }
                else if (instrNum == 8568)
                {
                    // Display, marker, threshold and bandwidth tables match the 8566 case. The
                    // differences are the frequency limits and the VBW and ratio defaults.
                    Language = Languages.HP8568;
                    LowBandMinFreq = -990e6;         //-990MHz
                    // The low band maximum, FsFMax and HighBandMaxFreq are all 150e7 (1.5e9), and
                    // InstPstMinFreq is 0. With a database range of 0 to 3e9, SetupInstrument
                    // defaults start to 0, stop to 1.5e9 and center to 0.75e9.
                    LowBandMaxFreq = FsFMax = 150e7;
                    InstPstMinFreq = 0;
                    HighBandMaxFreq = 150e7;
                    MinimumSpan = 0;
                    m_defDisplayLine = -45;

                    SweepPoints = 1001;
                    PresetOnDeviceClear = true;
                    MinDisplayUnit = 1;
                    MaxDisplayUnit = 1001;
                    OverrangeDisplayUnit = 1023;
                    NumMarkers = 4;
                    m_mkPkThreshDefault = -90;

                    //Min and max peak threshold
                    m_mkpeakThreshMax = 0;
                    m_mkpeakThreshMin = -100;

                    //RBW
                    m_baseManRbwValues = new double[] { 
                    10, 30, 100, 300, 1000, 3000, 10000, 30000, 100000, 300000, 
                    1000000, 3000000,
                     };
                    m_defRbw = 3e6;

                    //VBW
                    m_baseVbwValues = new double[] { 
                     1, 3, 10, 30, 100, 300, 1000, 3000, 10000, 30000, 
                     100000, 300000, 1000000, 3000000, 
                    };
                    m_defVbw = 1e6;

                    //RBW / VBW
                    m_baseRbwVbwValues = new[] { 0.003, 0.01, 0.03, 0.1, 0.3, 1, 3, };
                    m_defRbwVbw = 0.3;

                    //RBW / Span
                    m_baseRbwSpanValues = new[] { 10.0, 20.0, 50.0, 100.0, 200.0, 500.0, };

                    m_defRbrRatio = 106;
                    m_mkPkThreshDefault = -90;
                    m_defRbrValue = false;

                    //Init all NumericKeyEntry config
                    InitRbwTables();
                    InitVbwRbwTables();

                    //Buffered response
                    BufferedResponse = true;

                }
                else if (instrNum >= 8590 && instrNum <= 8595)
                {
                    // Covers numbers 8590 to 8595 inclusive. Any other number above 8565, such as
                    // 8567 or 8596, matches no branch, so only the stored name changes and every
                    // field, table and static provider keeps its earlier value.
                    Language = Languages.HP8590;
                    // This branch leaves m_defRbrRatio unchanged. It keeps the value from the
                    // previously set model, or 0 on a fresh instance.
                    LowBandMinFreq = -800e6;         //-800Mhz (inFA: -990Mhz)
                    LowBandMaxFreq = 2.80e9;         //2.80Ghz (inFA: 2.75Ghz)
                    // HighBandMaxFreq and FsFMax are both 2.2e10 through one chained assignment.
                    // SetupInstrument's default start is at least 2.75e9 from InstPstMinFreq,
                    // while the start range can go down to -800e6 or the database minimum,
                    // whichever is higher.
                    HighBandMaxFreq = FsFMax = 2.2e10;        //22Ghz
                    InstPstMinFreq = 2.75e9;
                    MinimumSpan = 1000;
                    m_defDisplayLine = -25;

                    // 401 sweep points. Unlike the other branches, PresetOnDeviceClear is false
                    // here.
                    SweepPoints = 401;
                    PresetOnDeviceClear = false;
                    MinDisplayUnit = 0;
                    MaxDisplayUnit = 600;
                    OverrangeDisplayUnit = 610;
                    NumMarkers = 1;
                    m_mkPkThreshDefault = -90;

                    //Min and max peak threshold
                    m_mkpeakThreshMax = 0;
                    m_mkpeakThreshMin = -100;

                    //RBW
                    m_baseManRbwValues = new double[] { 
                    1, 3, 10, 30, 100, 300, 1000, 3000, 10000, 30000, 
                    100000, 300000, 1000000, 2000000, 
                    };
                    // The RBW table tops out at 2e6 as in the first branch, so this default is its
                    // last entry, and InitRbwTables takes it as the RBW maximum.
                    m_defRbw = 2e6;

                    //VBW
                    m_baseVbwValues = new double[] { 
                     1, 3, 10, 30, 100, 300, 1000, 3000, 10000, 30000, 
                     100000, 300000, 1000000, 3000000, 
                    };
                    m_defVbw = 3e6;

                    //RBW / VBW
                    m_baseRbwVbwValues = new[] { 0.003, 0.01, 0.03, 0.1, 0.3, 1, 3, };
                    m_defRbwVbw = 1;

                    //RBW / Span
                    m_baseRbwSpanValues = new[] { 10.0, 20.0, 50.0, 100.0, 200.0, 500.0, };

                    //Init all NumericKeyEntry config
                    InitRbwTables();
                    InitVbwRbwTables();

                    //Buffered response
                    BufferedResponse = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of points per sweep to perform.
        /// </summary>
        /// <value>
        /// The sweep points.
        /// </value>
        public int SweepPoints { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the instruments preset on DCL or Reset.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [preset on device clear]; otherwise, <c>false</c>.
        /// </value>
        public bool PresetOnDeviceClear { get; set; }

        /// <summary>
        /// Gets or sets the minimum points in sweep display point.
        /// </summary>
        /// <value>
        /// The minimum display unit.
        /// </value>
        public int MinDisplayUnit { get; set; }

        /// <summary>
        /// Gets or sets the maximum points in sweep display point.
        /// </summary>
        /// <value>
        /// The maximum display unit.
        /// </value>
        public int MaxDisplayUnit { get; set; }

        /// <summary>
        /// Gets or sets the display unit.
        /// </summary>
        /// <value>
        /// The overrange display unit.
        /// </value>
        public int OverrangeDisplayUnit { get; set; }

        /// <summary>
        /// Gets or sets the minimum and maximum number of markers available.
        /// </summary>
        /// <value>
        /// The number of markers.
        /// </value>
        public int NumMarkers { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether or not the instrument's response data is buffered.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [buffered response]; otherwise, <c>false</c>.
        /// </value>
        public bool BufferedResponse { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating the language of the instrument.
        /// </summary>
        public Languages Language { get; set; }


        #region Init RBW / VBW tables

        /// <summary>
        /// Initializes the VBW/RBW tables.
        /// </summary>
        private void InitVbwRbwTables()
        {
            //VBW
            VbwValProvider = new LegacyFreqStepProvider(m_baseVbwValues);
            // Entry and knob providers use the per-model table, but the step provider uses a fixed
            // 14-value 1-3 sequence from 1 to 3e6. For numbers up to 8565 this differs from the
            // 109-value table; for the other models it holds the same values.
            VbwRpgProvider = new LegacyFreqRpgProvider(m_baseVbwValues);
            VbwStepProvider = new LegacyFreqStepProvider(new[]
                                                                     {
                                                                         1.0, 3.0, 10.0, 30.0, 100.0, 300.0, 1000.0,
                                                                         3000.0, 10000.0, 30000.0, 100000.0,
                                                                         300000.0, 1000000.0, 3000000.0,
                                                                     });

            // Minimum and maximum come from the first and last entries, so the table must be
            // ascending. For numbers up to 8565 this gives 1 and 3e6.
            m_vbwMax = m_baseVbwValues[m_baseVbwValues.Length - 1];
            m_vbwMin = m_baseVbwValues[0];

            //VBW / RBW
            RbwVbwValProvider = new ExplicitSequenceProvider(new ExplicitSequence(m_baseRbwVbwValues));
            // These ratio knob and step providers are instance fields, not statics. SetupRbwVbw
            // therefore reads them from this instance, while the static providers hold whatever
            // matched model was set last on any instance.
            m_rbwVbwRpgProvider = new LegacyFreqRpgProvider(m_baseRbwVbwValues);
            m_rbwVbwStepProvider = new LegacyFreqStepProvider(m_baseRbwVbwValues);
            // With the ratio table running from 0.003 to 3, m_rbwVbwMin is 0.003 and m_rbwVbwMax
            // is 3.
            m_rbwVbwMax = m_baseRbwVbwValues[m_baseRbwVbwValues.Length - 1];
            m_rbwVbwMin = m_baseRbwVbwValues[0];

            //RBW / Span
            RbwSpanValProvider = new ExplicitSequenceProvider(new ExplicitSequence(m_baseRbwSpanValues));
            // The RBW/Span ratio limits become 10 and 500 from the table's ends. SetupRbwVbw's
            // legacy-table branch uses them for the Span Rbw Ratio range.
            m_rbwSpanRpgProvider = new LegacyFreqRpgProvider(m_baseRbwSpanValues);
            m_rbwSpanStepProvider = new LegacyFreqStepProvider(m_baseRbwSpanValues);
            m_rbwSpanMax = m_baseRbwSpanValues[m_baseRbwSpanValues.Length - 1];
            m_rbwSpanMin = m_baseRbwSpanValues[0];
        }

        /// <summary>
        /// Initializes the RBW tables.
        /// </summary>
        private void InitRbwTables()
        {
            //RBW
            RbwValProvider = new LegacyFreqStepProvider(m_baseManRbwValues);
            // The entry and step providers are two separate instances over the same manual RBW
            // table, and the knob provider is a third.
            RbwRpgProvider = new LegacyFreqRpgProvider(m_baseManRbwValues);
            RbwStepProvider = new LegacyFreqStepProvider(m_baseManRbwValues);
            // For numbers up to 8565 and 8590 to 8595 this yields 1 to 2e6; for 8566 and 8568 it
            // yields 10 to 3e6. SetupRbwAutoMan applies these limits when the bandwidth limit is
            // Normal.
            m_rbwMax = m_baseManRbwValues[m_baseManRbwValues.Length - 1];
            m_rbwMin = m_baseManRbwValues[0];
        }
        #endregion

        /// <summary>
        /// Initializes the virtual SCPI Parameters.
        /// </summary>
        /// <param name="gpsaParms">The GPSA parms.</param>
        public void SetupInstrument(IDataDictionary gpsaParms)
        {
            // PlatformDatabase must hold boxed doubles under FreqMin and FreqMax. The unboxing
            // casts throw if a key is missing (null) or holds another numeric type.
            var PlatformDatabase = gpsaParms.SafeGet<Hashtable>("PlatformDatabase");
            var lowfreq = (double)PlatformDatabase["FreqMin"]; //minFrequency;
            var highfreq = (double)PlatformDatabase["FreqMax"]; //maxFrequency;

            // These direct casts throw InvalidCastException on a wrong type. The later lookups use
            // 'as' instead, which yields null and fails on first use.
            IEnumParameter sweepIFGainEnum = (IEnumParameter)gpsaParms["Swept IF Gain"];
            sweepIFGainEnum.DefaultValue = LowHigh.Low;

            IBooleanParameter sweetIFGainAuto = (IBooleanParameter)gpsaParms["Swept IF Gain Auto"];
            sweetIFGainAuto.DefaultValue = false;


            //INIT FREQUENCY RELATED parameters
            double maxFreq = HighBandMaxFreq; //defaults to 22e9 which is the band max and for 8590Series
            // maxFreq and maxCent are both the lower of HighBandMaxFreq and the database maximum.
            // maxStart is the higher of InstPstMinFreq and the database minimum, and becomes the
            // default start. minStart is the higher of LowBandMinFreq and the database minimum,
            // and becomes the lowest allowed start and center. For 8560 with a database range of 0
            // to 3.6e9: maxFreq 2.9e9, maxStart 0, minStart 0.
            if (highfreq < maxFreq)
            {
                maxFreq = highfreq; //use the available max
            }

            double maxStart = InstPstMinFreq;
            if (lowfreq > maxStart)
            {
                maxStart = lowfreq; //use the available min
            }

            double maxCent = HighBandMaxFreq;

            if (highfreq < maxCent)
            {
                maxCent = highfreq; //use the available max
            }

            double minStart = LowBandMinFreq; //defaults to -990e6 which is the -Fc for the lower band
            if (lowfreq > minStart)
            {
                minStart = lowfreq; //use the available min
            }

            IBooleanParameterArray dectectionAutoArray = gpsaParms["Detector Auto"] as IBooleanParameterArray;

            // Every element of Detector Auto gets false as both its default and its current value.
            for (var index = 0; index < dectectionAutoArray.Size; index++)
            {
                dectectionAutoArray[index].DefaultValue = dectectionAutoArray[index].Value = false;
            }

            var startFreqDefault = gpsaParms["Start Frequency"] as IDoubleParameter;
            var startFreqUI = gpsaParms["Start Frequency UI"] as IDoubleParameter;
            // The two assignments swap order depending on whether the new minimum lies above the
            // current maximum, so the parameter never holds a minimum above its maximum between
            // them. Example: current range 0 to 1e9, new range 2e9 to 3e9; the maximum becomes 3e9
            // first, then the minimum 2e9. Every range set in this class uses this pattern.
            if (minStart > startFreqUI.MaxValue)
            {
                // The start range ends MinimumSpan below the highest center, leaving room for the
                // stop. With maxCent 2.9e9 and MinimumSpan 100, start can go up to 2.9e9 - 100.
                startFreqUI.MaxValue = maxCent - MinimumSpan;
                startFreqUI.MinValue = minStart;
            }
            else
            {
                startFreqUI.MinValue = minStart;
                startFreqUI.MaxValue = maxCent - MinimumSpan;
            }
            // Start defaults to maxStart, not minStart. For 8566 and 8590 to 8595 the default
            // start therefore sits at InstPstMinFreq or higher, even though the range allows lower
            // values.
            startFreqDefault.DefaultValue = maxStart;
            startFreqUI.DefaultValue = maxStart;

            var stopFreqDefault = gpsaParms["Stop Frequency"] as IDoubleParameter;
            var stopFreqUI = gpsaParms["Stop Frequency UI"] as IDoubleParameter;
            // The stop range begins MinimumSpan above minStart. For 8590 to 8595 with a database
            // minimum of 0, minStart is 0 and stop can go no lower than 1000.
            if (minStart + MinimumSpan > stopFreqUI.MaxValue)
            {
                stopFreqUI.MaxValue = maxCent;
                stopFreqUI.MinValue = minStart + MinimumSpan;
            }
            else
            {
                stopFreqUI.MinValue = minStart + MinimumSpan;
                stopFreqUI.MaxValue = maxCent;
            }
            stopFreqDefault.DefaultValue = maxFreq;
            stopFreqUI.DefaultValue = maxFreq;

            var centerFreqDefault = gpsaParms["Center Frequency"] as IDoubleParameter;
            var centerFreqUI = gpsaParms["Center Frequency UI"] as IDoubleParameter;
            // The center default is the midpoint of the default start and stop. It is written once
            // before the range is set and again after it.
            centerFreqUI.DefaultValue = (maxStart + maxFreq) / 2;
            if (minStart > centerFreqUI.MaxValue)
            {
                centerFreqUI.MaxValue = maxCent;
                centerFreqUI.MinValue = minStart;
            }
            else
            {
                centerFreqUI.MinValue = minStart;
                centerFreqUI.MaxValue = maxCent;
            }

            centerFreqDefault.DefaultValue = (maxStart + maxFreq) / 2;
            centerFreqUI.DefaultValue = (maxStart + maxFreq) / 2;

            ((INumericParameter)centerFreqDefault).StepProvider = new Agilent8560SeriesCFStepProvider(gpsaParms);
            ((INumericParameter)centerFreqUI).StepProvider = new Agilent8560SeriesCFStepProvider(gpsaParms);

            ((INumericParameter)centerFreqDefault).EntryQuantizer = new FreqQuantizer(gpsaParms, WhichFreq.Center);
            ((INumericParameter)centerFreqUI).EntryQuantizer = new FreqQuantizer(gpsaParms, WhichFreq.Center);

            // Copies the defaults and limits just set into the public statics ending in Rlc for
            // use elsewhere. The matching Base statics are not written here.
            CenterFrequencyRlc = centerFreqDefault.DefaultValue;
            MaxCenterFrequencyRlc = centerFreqUI.MaxValue;
            MinCenterFrequencyRlc = centerFreqUI.MinValue;
            StartFrequencyRlc = startFreqDefault.DefaultValue;
            MaxStartFrequencyRlc = startFreqUI.MaxValue;
            MinStartFrequencyRlc = startFreqUI.MinValue;
            StopFrequencyRlc = stopFreqDefault.DefaultValue;
            MaxStopFrequencyRlc = stopFreqUI.MaxValue;
            MinStopFrequencyRlc = stopFreqUI.MinValue;

            var span = gpsaParms["Span"] as IFrequencyParameter;

            // Span may reach the full database width, while its default is the default stop minus
            // the default start. For 8566 with a database range of 0 to 26.5e9, that gives a
            // 26.5e9 maximum and a 20e9 default.
            span.MaxValue = highfreq - lowfreq;
            span.MinValue = 0;
            span.DefaultValue = maxFreq - maxStart;
            // A current span of exactly 0 is raised to 1; any other value is left as it is.
            if (span.Value == 0)
                span.Value = span.Value + 1;

            ((INumericParameter)span).EntryQuantizer = new Agilent8560SeriesSpanEvenQuantizer(gpsaParms);

            // Frequency Offset gets a default of 0, and its current value is reset to that
            // default.
            var sweepTimeOffset = gpsaParms["Frequency Offset"] as IDoubleParameter;
            sweepTimeOffset.DefaultValue = 0;
            sweepTimeOffset.Value = sweepTimeOffset.DefaultValue;

            var sweepPoints = gpsaParms["Sweep Points"] as IIntParameter;
            sweepPoints.Enabled = true;

            // Both minimum and maximum are set to SweepPoints, pinning the parameter to one value
            // (601, 1001 or 401 per model). It is then disabled with a not-available message.
            if (SweepPoints > sweepPoints.MaxValue)
            {
                sweepPoints.MaxValue = SweepPoints;
                sweepPoints.MinValue = SweepPoints;
            }
            else
            {
                sweepPoints.MinValue = SweepPoints;
                sweepPoints.MaxValue = SweepPoints;
            }

            sweepPoints.DefaultValue = SweepPoints;
            sweepPoints.Enabled = false;
            sweepPoints.DisabledErrorMessage = RLBCStrings.ParameterNotAvailable;

            // The mechanical attenuation step defaults to 10, and the sweep type below defaults to
            // swept analysis.
            var mechAttenStepSizeDefault = gpsaParms["Mechanical Atten Step Size"] as IRelativeAmplitudeParameter;
            mechAttenStepSizeDefault.DefaultValue = 10;

            var sweepTypeDefault = gpsaParms["Sweep Type"] as SweepTypeHWEnumParam;
            sweepTypeDefault.DefaultValue = AcquisitionTech.SA;

            // RBW and the Gaussian 3 dB RBW share one default from the model. The VBW default and
            // the ratio default also come from the Instrument setter, and the ratio auto mode
            // defaults to off.
            var rbwDefault = gpsaParms["Resolution Band Width"] as IFrequencyParameter;
            rbwDefault.DefaultValue = m_defRbw;

            var gaussian3dBRbwDefault = gpsaParms["Gaussian3dBRbw"] as IFrequencyParameter;
            gaussian3dBRbwDefault.DefaultValue = m_defRbw;

            var vbwDefault = gpsaParms["Video Bandwidth"] as IFrequencyParameter;
            vbwDefault.DefaultValue = m_defVbw;

            var vbwRbwRatioAuto = gpsaParms["VbwRbwRatioMode"] as IBooleanParameter;
            vbwRbwRatioAuto.DefaultValue = false;

            var vbwRbwPercentDefault = gpsaParms["Video Bandwidth Resolution Bandwidth Ratio"] as IDoubleParameter;
            vbwRbwPercentDefault.DefaultValue = m_defRbwVbw;

            // The video trigger range is the same for every model: -220 to 30 from the class
            // constants, with default 0 and step 10.
            double VTLMin = VideoTriggerLevelMin;
            int VTLMax = VideoTriggerLevelMax;

            var nbMaxPeakCurrentDcDefault = gpsaParms["Video Trigger Level"] as IDoubleParameter;
            if (VTLMin > nbMaxPeakCurrentDcDefault.MaxValue)
            {
                nbMaxPeakCurrentDcDefault.MaxValue = VTLMax;
                nbMaxPeakCurrentDcDefault.MinValue = VTLMin;
            }
            else
            {
                nbMaxPeakCurrentDcDefault.MinValue = VTLMin;
                nbMaxPeakCurrentDcDefault.MaxValue = VTLMax;
            }
            nbMaxPeakCurrentDcDefault.DefaultValue = 0;
            ((INumericParameter)nbMaxPeakCurrentDcDefault).StepProvider = new LinearSequenceProvider(10);

            var sweepTimeDefault = gpsaParms["Trigger Delay"] as IDoubleParameter;
            // Trigger Delay's maximum is capped at 65.535e-3 here; its step provider is set
            // further down.
            sweepTimeDefault.MaxValue = 65.535e-3; //max value is 65.535ms

            var spanRbsRatio = gpsaParms["Span Rbw Ratio"] as IDoubleParameter;
            // The span/RBW ratio default is 90.9 for numbers up to 8565 and 106 for 8566 and 8568.
            spanRbsRatio.DefaultValue = m_defRbrRatio;

            var spanRbsRatioAuto = gpsaParms["SpanRbwRatioMode"] as IBooleanParameter;
            spanRbsRatioAuto.DefaultValue = m_defRbrValue;

            var displayLine = gpsaParms["DisplayLineValue"] as IDoubleParameter;
            displayLine.DefaultValue = m_defDisplayLine;

            PeakCriteriaEnumParam search = gpsaParms["PeakSearchCriteria"] as PeakCriteriaEnumParam;
            search.DefaultValue = PeakCriteriaType.Absolute;

            // Video gating is forced to the delay-and-length method with its auto mode off, as
            // both default and current value. Gate delay and length then get defaults of 3e-6 and
            // 1e-6.
            var videoGateMethodDef = (IEnumParameter)gpsaParms["VideoGateMethod"];
            videoGateMethodDef.DefaultValue = VideoGateMethod.DelayAndLength;
            videoGateMethodDef.Value = VideoGateMethod.DelayAndLength;

            var videoGateMethodAuto = (IBooleanParameter)gpsaParms["VideoGateMethodAuto"];
            videoGateMethodAuto.DefaultValue = false;
            videoGateMethodAuto.Value = false;

            var gateDelayDef = (ITimeParameter)gpsaParms["GateDelay"];
            ((INumericParameter)gateDelayDef).StepProvider = new LegacyGateStepProvider();
            // The chained assignment stores 3e-6 as the default and also copies it into
            // GateDelayRlc; gate length does the same below with 1e-6.
            GateDelayRlc = gateDelayDef.DefaultValue = 3e-6;
            gateDelayDef.SaveRecallType = 22;

            var gateLengthDef = (ITimeParameter)gpsaParms["GateLength"];
            ((INumericParameter)gateLengthDef).StepProvider = new LegacyGateStepProvider();
            GateLengthRlc = gateLengthDef.DefaultValue = 1e-6;
            gateLengthDef.SaveRecallType = 22;

            // Only the Rlc reference value is set; ExtFreqRefBase is not touched here.
            ExtFreqRefRlc = ReferenceOscillator.External10Mhz;

            var markerCountResolution =
                (IFrequencyParameterArray)gpsaParms["MarkerCountResolution"];

            // Each marker's count resolution defaults to 10e3 and steps through seven decade
            // values from 1 to 1e6. Its entry quantizer is built from the same seven values.
            foreach (IFrequencyParameter markerRes in markerCountResolution)
            {
                markerRes.DefaultValue = 10.0e3;
                ((INumericParameter)markerRes).StepProvider =
                    new ExplicitSequenceProvider(new ExplicitSequence(new[] { 1.0, 10.0, 100.0, 1000.0, 10.0e3, 100.0e3, 1.0e6 }));
                markerRes.SaveRecallType = 22;
                ((INumericParameter)markerRes).EntryQuantizer =
                    new Agilent8560SeriesRoundDownProvider(1.0, 10.0, 100.0, 1000.0, 10000.0, 100000.0, 1000000.0);
            }
            var peakThresholdUI = gpsaParms["PeakThreshold"] as IAmplitudeParameter;

            // Peak threshold range per model: -200 to 30 for numbers up to 8565, -100 to 0
            // otherwise.
            if (m_mkpeakThreshMin > peakThresholdUI.MaxValue)
            {
                peakThresholdUI.MaxValue = m_mkpeakThreshMax;
                peakThresholdUI.MinValue = m_mkpeakThreshMin;
            }
            else
            {
                peakThresholdUI.MinValue = m_mkpeakThreshMin;
                peakThresholdUI.MaxValue = m_mkpeakThreshMax;
            }
            peakThresholdUI.DefaultValue = m_mkPkThreshDefault;

            var sigTrackSa = gpsaParms["SAAPISigTrackOff"] as IBooleanParameter;
            sigTrackSa.DefaultValue = false;

            // Average type is RMS for both default and current value.
            var averageType = gpsaParms["Average Type"] as IEnumParameter;
            averageType.DefaultValue = AverageType.Rms;
            averageType.Value = AverageType.Rms;

            averageType.SaveRecallType = 22;

            // This is the same Trigger Delay parameter capped above; it now gets a linear step of
            // 0.01.
            var triggerDelay = (ITimeParameter)gpsaParms["Trigger Delay"];
            ((INumericParameter)triggerDelay).StepProvider = new LinearSequenceProvider(0.01);
            //Platform needed parameters
            var peakThreshState = (IBooleanParameter)gpsaParms["PeakThreshLineState"];
            peakThreshState.DefaultValue = false;

            var peakThreshOn = (IBooleanParameter)gpsaParms["PeakThresholdOn"];
            peakThreshOn.DefaultValue = false;

            // Only this lookup is checked for null. When NoiseCorrections is absent or of another
            // type, its settings are skipped.
            var noiseCorr = gpsaParms["NoiseCorrections"] as IOnOffParameter;
            if (noiseCorr != null)
            {
                noiseCorr.DefaultValue = OnOffValue.On;
                noiseCorr.Value = OnOffValue.On;
            }
        }//end SetupInstrument

        /// <summary>
        /// Sets up RBW and VBW step and entry functionality. (ranges and providers)
        /// </summary>
        /// <param name="gpsaParms">The GPSA parameters</param>
        public void SetupRbwVbw(IDataDictionary gpsaParms)
        {
            // All lookups use 'as', so a missing or differently typed entry surfaces as a
            // NullReferenceException at its first use below.
            var legacyFreqLimit = gpsaParms["LegacyFreqLimits"] as IEnumParameter;
            var mainRbw = gpsaParms["Resolution Band Width"] as IFrequencyParameter;
            var gauRbw = gpsaParms["Gaussian3dBRbw"] as IFrequencyParameter;
            var mainVbw = gpsaParms["Video Bandwidth"] as IFrequencyParameter;
            var vbwRbwRatio = gpsaParms["Video Bandwidth Resolution Bandwidth Ratio"] as IDoubleParameter;
            var spanRbwRatio = gpsaParms["Span Rbw Ratio"] as IDoubleParameter;
            var rbwShapeDefault = (gpsaParms["Resolution Bandwidth Shape"] as RbwShapeEnumParam);
            var rbwFilterBwDefault = gpsaParms["Resolution Bandwidth Filter Bandwidth"] as RbwFilterBwEnumParam;
            var vbwModeDefault = gpsaParms["VbwMode"] as IBooleanParameter;
            // VbwMode is read before any range or provider change and written back at the end.
            // Whatever those changes do to it, the method leaves the mode with the value it had on
            // entry.
            bool vbwState = vbwModeDefault.Value;

            // WithinTenPercent takes its RBW and VBW sets from the platform database and uses the
            // platform's own providers. Any other value uses this class's per-model tables and
            // then calls SetupRbwAutoMan.
            if ((LegacyRBWVBWLimit)legacyFreqLimit.Value == LegacyRBWVBWLimit.WithinTenPercent)
            {
                var legacyRbwVbwLimit = gpsaParms.SafeGet<Hashtable>("PlatformDatabase");
                // Both arrays must be non-empty and ascending, because their first and last
                // entries become the minimum and maximum. A missing key gives null here, and the
                // indexing below then throws.
                double[] legacyRBWset = (double[])legacyRbwVbwLimit["RbwSetTenPercent"];
                var rbwSet = new ExplicitSequence(legacyRBWset);
                var explicitProvider = new ExplicitSequenceProvider(rbwSet);

                double[] legacyVBWset = (double[])legacyRbwVbwLimit["VbwSetRpgTenPercent"];
                var vbwSet = new ExplicitSequence(legacyVBWset);
                var explicitVBWProvider = new ExplicitSequenceProvider(vbwSet);

                // One provider instance quantizes entry for both RBW parameters, and both get the
                // same range from the database set.
                mainRbw.EntryQuantizer = explicitProvider;

                if (legacyRBWset[0] > mainRbw.MaxValue)
                {
                    mainRbw.MaxValue = legacyRBWset[legacyRBWset.Length - 1];
                    mainRbw.MinValue = legacyRBWset[0];
                }
                else
                {
                    mainRbw.MinValue = legacyRBWset[0];
                    mainRbw.MaxValue = legacyRBWset[legacyRBWset.Length - 1];
                }

                gauRbw.EntryQuantizer = explicitProvider;

                if (legacyRBWset[0] > gauRbw.MaxValue)
                {
                    gauRbw.MaxValue = legacyRBWset[legacyRBWset.Length - 1];
                    gauRbw.MinValue = legacyRBWset[0];
                }
                else
                {
                    gauRbw.MinValue = legacyRBWset[0];
                    gauRbw.MaxValue = legacyRBWset[legacyRBWset.Length - 1];
                }

                mainVbw.EntryQuantizer = explicitVBWProvider;

                if (legacyVBWset[0] > mainVbw.MaxValue)
                {
                    mainVbw.MaxValue = legacyVBWset[legacyVBWset.Length - 1];
                    mainVbw.MinValue = legacyVBWset[0];
                }
                else
                {
                    mainVbw.MinValue = legacyVBWset[0];
                    mainVbw.MaxValue = legacyVBWset[legacyVBWset.Length - 1];
                }

                // The VBW/RBW ratio gets a logarithmic entry quantizer and a range of 0.00001 to
                // 3000000. Its guard compares the current maximum with the new minimum, which is
                // the usual check written the other way round.
                vbwRbwRatio.EntryQuantizer = new LogarithmicSequenceProvider(2, AccuracyFactory.Relative(1));
                if (vbwRbwRatio.MaxValue < 0.00001)
                {
                    vbwRbwRatio.MaxValue = 3000000;
                    vbwRbwRatio.MinValue = 0.00001;
                }
                else
                {
                    vbwRbwRatio.MinValue = 0.00001;
                    vbwRbwRatio.MaxValue = 3000000;
                }

                // Span/RBW ratio entry is unquantized on this branch, with a range of 2 to 10000.
                spanRbwRatio.EntryQuantizer = null;
                if (spanRbwRatio.MaxValue < 2)
                {
                    spanRbwRatio.MaxValue = 10000;
                    spanRbwRatio.MinValue = 2;
                }
                else
                {
                    spanRbwRatio.MinValue = 2;
                    spanRbwRatio.MaxValue = 10000;
                }

                // Knob and step providers here are new platform providers built from the
                // dictionary, not from the class's tables.
                mainRbw.RpgProvider = new Agilent.SA.GPSA.RbwRpgProvider(gpsaParms);
                mainRbw.StepProvider = new GpsaRbwStepProvider(gpsaParms);

                gauRbw.RpgProvider = new Agilent.SA.GPSA.RbwRpgProvider(gpsaParms);
                gauRbw.StepProvider = new GpsaRbwStepProvider(gpsaParms);

                mainVbw.RpgProvider = new Agilent.SA.GPSA.VbwRpgProvider(gpsaParms);
                mainVbw.StepProvider = new Agilent.SA.GPSA.VbwStepProvider(gpsaParms);

                vbwRbwRatio.RpgProvider = new VbwRbwRatioRpgProvider(gpsaParms);
                vbwRbwRatio.StepProvider = new VbwRbwRatioStepProvider(gpsaParms);

                spanRbwRatio.RpgProvider = new SpanRbwRatioRpgProvider(gpsaParms);
                spanRbwRatio.StepProvider = new SpanRbwRatioStepProvider(gpsaParms);

                // Shape and filter bandwidth are enabled on this branch. The other branch fixes
                // them to flat top and disables them.
                rbwShapeDefault.Enabled = true;
                rbwFilterBwDefault.Enabled = true;
            }
            else
            {
                // The static RBW and VBW providers come from whichever matched model was set last
                // on any instance. The ratio providers are this instance's own.
                mainRbw.RpgProvider = RbwRpgProvider;
                gauRbw.RpgProvider = RbwRpgProvider;
                mainVbw.RpgProvider = VbwRpgProvider;
                vbwRbwRatio.RpgProvider = m_rbwVbwRpgProvider;
                spanRbwRatio.RpgProvider = m_rbwSpanRpgProvider;

                mainRbw.StepProvider = RbwStepProvider;
                gauRbw.StepProvider = RbwStepProvider;
                mainVbw.StepProvider = VbwStepProvider;
                vbwRbwRatio.StepProvider = m_rbwVbwStepProvider;
                spanRbwRatio.StepProvider = m_rbwSpanStepProvider;

                // Both ratios have unquantized entry on this branch.
                mainRbw.EntryQuantizer = RbwValProvider;
                gauRbw.EntryQuantizer = RbwValProvider;
                mainVbw.EntryQuantizer = VbwValProvider;
                vbwRbwRatio.EntryQuantizer = null;
                spanRbwRatio.EntryQuantizer = null;

                // Only VBW and the two ratios get ranges here; RBW ranges are left to
                // SetupRbwAutoMan at the end of this branch. For numbers up to 8565 this gives VBW
                // 1 to 3e6, RBW/VBW ratio 0.003 to 3 and RBW/Span ratio 10 to 500.
                if (m_vbwMin > mainVbw.MaxValue)
                {
                    mainVbw.MaxValue = m_vbwMax;
                    mainVbw.MinValue = m_vbwMin;
                }
                else
                {
                    mainVbw.MinValue = m_vbwMin;
                    mainVbw.MaxValue = m_vbwMax;
                }

                if (m_rbwVbwMin > vbwRbwRatio.MaxValue)
                {
                    vbwRbwRatio.MaxValue = m_rbwVbwMax;
                    vbwRbwRatio.MinValue = m_rbwVbwMin;
                }
                else
                {
                    vbwRbwRatio.MinValue = m_rbwVbwMin;
                    vbwRbwRatio.MaxValue = m_rbwVbwMax;
                }

                if (m_rbwSpanMin > spanRbwRatio.MaxValue)
                {
                    spanRbwRatio.MaxValue = m_rbwSpanMax;
                    spanRbwRatio.MinValue = m_rbwSpanMin;
                }
                else
                {
                    spanRbwRatio.MinValue = m_rbwSpanMin;
                    spanRbwRatio.MaxValue = m_rbwSpanMax;
                }

                // These fixed shape and filter settings match SetupRbwAutoMan's Normal branch,
                // which writes them again when the limit is Normal.
                rbwFilterBwDefault.DefaultValue = RbwFilterBw.Rbw3dbFlatTopImplicitGauss;
                rbwFilterBwDefault.Value = RbwFilterBw.Rbw3dbFlatTopImplicitGauss;
                rbwFilterBwDefault.Enabled = false;
                rbwFilterBwDefault.DisabledErrorMessage = "Disabled due to Limit Bandwidth setting";
                rbwShapeDefault.DefaultValue = RbwShape.Flattop;
                rbwShapeDefault.Value = RbwShape.Flattop;
                rbwShapeDefault.Enabled = false;
                rbwShapeDefault.DisabledErrorMessage = "Disabled due to Limit Bandwidth setting";

                SetupRbwAutoMan(gpsaParms);
            }

            vbwModeDefault.Value = vbwState;
        }

        /// <summary>
        /// Sets up RBW auto/manual functionality.
        /// </summary>
        /// <param name="gpsaParms">The GPSA parameters</param>
        public void SetupRbwAutoMan(IDataDictionary gpsaParms)
        {
            // Like SetupRbwVbw with VbwMode, this reads RbwMode first and writes it back at the
            // end, so its value survives the range changes.
            var rbwModeDefault = gpsaParms["RbwMode"] as IBooleanParameter;
            var rbwDefault = gpsaParms["Resolution Band Width"] as IFrequencyParameter;
            var gau3dBrbwDefault = gpsaParms["Gaussian3dBRbw"] as IFrequencyParameter;
            var legacyFreqLimit = gpsaParms["LegacyFreqLimits"] as IEnumParameter;
            var rbwShapeDefault = (gpsaParms["Resolution Bandwidth Shape"] as RbwShapeEnumParam);
            var rbwFilterBwDefault = gpsaParms["Resolution Bandwidth Filter Bandwidth"] as RbwFilterBwEnumParam;

            bool rbwState = rbwModeDefault.Value;


            // This checks for Normal (limit on), while SetupRbwVbw checks for WithinTenPercent
            // (limit off), so the two methods take matching branches.
            if ((LegacyRBWVBWLimit)legacyFreqLimit.Value == LegacyRBWVBWLimit.Normal)
            {

                // Both RBW parameters get the per-model limits from InitRbwTables, for example 10
                // to 3e6 for 8566 and 8568.
                if (m_rbwMin > rbwDefault.MaxValue)
                {
                    rbwDefault.MaxValue = m_rbwMax;
                    rbwDefault.MinValue = m_rbwMin;
                }
                else
                {
                    rbwDefault.MinValue = m_rbwMin;
                    rbwDefault.MaxValue = m_rbwMax;
                }

                if (m_rbwMin > gau3dBrbwDefault.MaxValue)
                {
                    gau3dBrbwDefault.MaxValue = m_rbwMax;
                    gau3dBrbwDefault.MinValue = m_rbwMin;
                }
                else
                {
                    gau3dBrbwDefault.MinValue = m_rbwMin;
                    gau3dBrbwDefault.MaxValue = m_rbwMax;
                }

                // Once both ranges are set, the Gaussian 3 dB RBW takes the main RBW's current
                // value, so the two match on this branch.
                gau3dBrbwDefault.Value = rbwDefault.Value;

                rbwFilterBwDefault.DefaultValue = RbwFilterBw.Rbw3dbFlatTopImplicitGauss;
                rbwFilterBwDefault.Value = RbwFilterBw.Rbw3dbFlatTopImplicitGauss;
                rbwFilterBwDefault.Enabled = false;
                rbwFilterBwDefault.DisabledErrorMessage = "Disabled due to Limit Bandwidth setting";

                rbwShapeDefault.DefaultValue = RbwShape.Flattop;
                rbwShapeDefault.Value = RbwShape.Flattop;
                rbwShapeDefault.Enabled = false;
                rbwShapeDefault.DisabledErrorMessage = "Disabled due to Limit Bandwidth setting";
            }
            else
            {
                // This branch takes the RBW limits from the database set and enables shape and
                // filter bandwidth. Unlike SetupRbwVbw, it sets no quantizers or providers.
                var legacyRbwVbwLimit = gpsaParms.SafeGet<Hashtable>("PlatformDatabase");
                double[] legacyRBWset = (double[])legacyRbwVbwLimit["RbwSetTenPercent"];
                double[] legacyVBWset = (double[])legacyRbwVbwLimit["VbwSetRpgTenPercent"];
                if (legacyRBWset[0] > rbwDefault.MaxValue)
                {
                    rbwDefault.MaxValue = legacyRBWset[legacyRBWset.Length - 1];
                    rbwDefault.MinValue = legacyRBWset[0];
                }
                else
                {
                    rbwDefault.MinValue = legacyRBWset[0];
                    rbwDefault.MaxValue = legacyRBWset[legacyRBWset.Length - 1];
                }

                if (legacyRBWset[0] > gau3dBrbwDefault.MaxValue)
                {
                    gau3dBrbwDefault.MaxValue = legacyRBWset[legacyRBWset.Length - 1];
                    gau3dBrbwDefault.MinValue = legacyRBWset[0];
                }
                else
                {
                    gau3dBrbwDefault.MinValue = legacyRBWset[0];
                    gau3dBrbwDefault.MaxValue = legacyRBWset[legacyRBWset.Length - 1];
                }

                rbwFilterBwDefault.Enabled = true;
                rbwShapeDefault.Enabled = true;

            }

            rbwModeDefault.Value = rbwState;
        }

        /// <summary>
        /// Sets up the sweep time rules for the parameter dictionary
        /// </summary>
        /// <param name="m_GpsaParms">Parameter dictionary</param>
        public void SetupSweepTimeRules(IDataDictionary m_GpsaParms)
        {
            // All seven lookups use 'as', so a missing entry throws at its first use.
            var sweepTimeRuleLegacy = m_GpsaParms["LegacySweepTime"] as IEnumParameter;
            var sweepTimeRule = m_GpsaParms["SweepTypeRule"] as SweepTypeAutoRuleEnumParam;
            var autoSweepTimeRule = m_GpsaParms["SweepTypeRuleAuto"] as IBooleanParameter;
            var sweepTypeAuto = m_GpsaParms["SweepTypeMode"] as IBooleanParameter;
            var sweepTypeUI = m_GpsaParms["SweepTypeUI"] as SweepTypeUIEnumParam;
            var fftWidth = m_GpsaParms["FftWidth"] as IFrequencyParameter;
            var fftWidthAuto = m_GpsaParms["FftWidthAuto"] as IBooleanParameter;
            // The model number is parsed from Instrument the same way as in its setter, so
            // Instrument must already be set. Any number up to 8565 takes the first branch; every
            // other number takes the second, including numbers the setter has no branch for.
            int instrNum = int.Parse(Regex.Match(Instrument, @"\d+").Groups[0].ToString());
            if (instrNum <= 8565)
            {
                // Auto and Manual10ms both choose swept with the coupled rule, and Manual100us
                // chooses the fixed rule. Any other value stays swept but fixes the FFT width at
                // 4.0e3 with auto off. The rule auto flag is false in all four cases.
                if ((LegacySweepTimeRule)sweepTimeRuleLegacy.Value == LegacySweepTimeRule.Auto)
                {
                    sweepTypeUI.Value = SweepTypeUI.Swept;
                    fftWidthAuto.Value = true;
                    sweepTimeRule.Value = SwpTypeAutoRule.Coupled;
                    autoSweepTimeRule.Value = false;
                }
                else if ((LegacySweepTimeRule)sweepTimeRuleLegacy.Value == LegacySweepTimeRule.Manual10ms)
                {
                    sweepTypeUI.Value = SweepTypeUI.Swept;
                    fftWidthAuto.Value = true;
                    sweepTimeRule.Value = SwpTypeAutoRule.Coupled;
                    autoSweepTimeRule.Value = false;
                }
                else if ((LegacySweepTimeRule)sweepTimeRuleLegacy.Value == LegacySweepTimeRule.Manual100us)
                {
                    sweepTypeUI.Value = SweepTypeUI.Swept;
                    fftWidthAuto.Value = true;
                    sweepTimeRule.Value = SwpTypeAutoRule.Fixed;
                    autoSweepTimeRule.Value = false;
                }
                else
                {
                    sweepTypeUI.Value = SweepTypeUI.Swept;
                    fftWidth.Value = 4.0e3;
                    fftWidthAuto.Value = false;
                    sweepTimeRule.Value = SwpTypeAutoRule.Coupled;
                    autoSweepTimeRule.Value = false;
                }

                // Sweep type auto is true in every case on this branch, and the current choices
                // become the defaults.
                sweepTypeAuto.Value = true;
                sweepTypeAuto.DefaultValue = sweepTypeAuto.Value;
                sweepTypeUI.DefaultValue = sweepTypeUI.Value;

            }
            else
            {
                // The first three cases match the other branch. The last case switches to FFT with
                // sweep type auto off and leaves the FFT width as it was.
                if ((LegacySweepTimeRule)sweepTimeRuleLegacy.Value == LegacySweepTimeRule.Auto)
                {
                    sweepTypeUI.Value = SweepTypeUI.Swept;
                    fftWidthAuto.Value = true;
                    sweepTimeRule.Value = SwpTypeAutoRule.Coupled;
                    autoSweepTimeRule.Value = false;
                    sweepTypeAuto.Value = true;
                }
                else if ((LegacySweepTimeRule)sweepTimeRuleLegacy.Value == LegacySweepTimeRule.Manual10ms)
                {
                    sweepTypeUI.Value = SweepTypeUI.Swept;
                    fftWidthAuto.Value = true;
                    sweepTimeRule.Value = SwpTypeAutoRule.Coupled;
                    autoSweepTimeRule.Value = false;
                    sweepTypeAuto.Value = true;
                }
                else if ((LegacySweepTimeRule)sweepTimeRuleLegacy.Value == LegacySweepTimeRule.Manual100us)
                {
                    sweepTypeUI.Value = SweepTypeUI.Swept;
                    fftWidthAuto.Value = true;
                    sweepTimeRule.Value = SwpTypeAutoRule.Fixed;
                    autoSweepTimeRule.Value = false;
                    sweepTypeAuto.Value = true;
                }
                else
                {
                    sweepTypeUI.Value = SweepTypeUI.FFT;
                    sweepTimeRule.Value = SwpTypeAutoRule.Coupled;
                    autoSweepTimeRule.Value = false;
                    sweepTypeAuto.Value = false;
                }
                sweepTypeAuto.DefaultValue = sweepTypeAuto.Value;
                sweepTypeUI.DefaultValue = sweepTypeUI.Value;
            }
            // Defaults are copied from the values just chosen on either branch. A value not
            // written above, such as the FFT width outside the last case of the first branch,
            // keeps its current value as the new default.
            fftWidthAuto.DefaultValue = fftWidthAuto.Value;
            fftWidth.DefaultValue = fftWidth.Value;
            sweepTimeRule.DefaultValue = sweepTimeRule.Value;
            autoSweepTimeRule.DefaultValue = autoSweepTimeRule.Value;
        }
    }//end class
}//end namespace
