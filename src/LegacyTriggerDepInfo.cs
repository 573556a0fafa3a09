using System;

using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Rules.K2600.T1;
using Agilent.SA.GPSA.Rules.Traits;
using Agilent.SA.GPSA.Utility;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Messaging;
using Agilent.SA.Measurements;
using Agilent.SA.SmiTools;
using Agilent.SA.Types;
using Agilent.SA.Utility;
using Keysight.SA.Data;


namespace Agilent.SA.Rlbc
{

  /// <summary>
  /// Dependency for Trigger Offset Forced
  /// </summary>
  public class LegacyTriggerOffsetForcedDepInfo : Common.DR.DataObjDepInfo
  {
    private static System.Type[] m_sups = new System.Type[] {
                        typeof(Agilent.SA.GPSA.Deps.SpanDepInfo), 
                        typeof (Agilent.SA.GPSA.Deps.PresetEventDepInfo) };
    private IBooleanParameter m_triggerOffsetForced;
    private IFrequencyParameter m_span;

    public LegacyTriggerOffsetForcedDepInfo(IDataDictionary dict) : base(dict.SafeGet<IParameter>("Trigger Offset Forced"), m_sups)
    {
      m_triggerOffsetForced = dict["Trigger Offset Forced"] as IBooleanParameter;
      m_span = dict["Span"] as IFrequencyParameter; 
    }

    public override void Adjust()
    {
      // default value depends on span
      base.Adjust();
      // Forced is true only in zero span, so any nonzero span clears it.
      if (m_span.Value == 0.0)
      {
        m_triggerOffsetForced.Value = true;
      }
      else
      {
        m_triggerOffsetForced.Value = false;
      }
    }
  }


  /// <summary>
  /// Dependency for External Trigger Delay Offset.
  /// </summary>
  public class ExternalTriggerDelayOffsetDepInfo : Common.DR.DataObjDepInfo
  {
    protected static System.Type[] m_superiors = new Type[] 
    {
      typeof(Agilent.SA.GPSA.Deps.RbwDepInfo),
      typeof(LegacyLanguageDepInfo),
      typeof (Agilent.SA.GPSA.Deps.PresetEventDepInfo) 

    };
    IEnumParameter m_emulatedModel;
    IFrequencyParameter m_resolutionBw;
    ITimeParameter m_extTrigger1DelayOffset;

    /// <summary>
    /// Initializes a new instance of the ExternalTriggerDelayOffsetDepInfo class.
    /// </summary>
    public ExternalTriggerDelayOffsetDepInfo(IDataDictionary info)
      : base(info["External1 Trigger Delay"], info, m_superiors)
    {
      m_extTrigger1DelayOffset = info["Trigger Offset"] as ITimeParameter;
      // The model enum's text is parsed from character 2 for four characters, so every value must
      // have at least six characters with digits there or Int32.Parse throws.
      m_emulatedModel = info["LegacyModel"] as IEnumParameter;
      m_resolutionBw = info["Resolution Band Width"] as IFrequencyParameter;
    }

    public override void Adjust()
    {
      base.Adjust();

      // Each family needs its own rule
      int model = Int32.Parse(m_emulatedModel.Value.ToString().Substring(2, 4));
      // Models up to 8565 use a fixed 220 us below 300 Hz RBW; at 300 Hz and above the offset is
      // 1.89 us plus 1.946 / RBW, for example 1.89e-6 + 1.946 / 1e3 = about 1.948 ms at 1 kHz.
      if (model <= 8565)
      {
        if (m_resolutionBw.Value < 300.0)
        {
          m_extTrigger1DelayOffset.Value = 220e-6;
        }
        else
        {
          m_extTrigger1DelayOffset.Value = 1.89e-6 + (1.946 / m_resolutionBw.Value);
        }
        return;
      }
      // Models from 8566 to 8568 switch the numerator from 1.946 to 2.006 at 100 kHz RBW; at 100
      // kHz that gives 1.89e-6 + 2.006 / 1e5 = about 21.95 us.
      if (model <= 8568)
      {
        if (m_resolutionBw.Value < 100e3)
        {
          m_extTrigger1DelayOffset.Value = 1.89e-6 + (1.946 / m_resolutionBw.Value);
        }
        else
        {
          m_extTrigger1DelayOffset.Value = 1.89e-6 + (2.006 / m_resolutionBw.Value);
        }
        return;
      }
      // All later models always use the 2.006 numerator, so a zero RBW here would give an infinite
      // offset.
      m_extTrigger1DelayOffset.Value = 1.89e-6 + (2.006 / m_resolutionBw.Value);
    }
  }

  /// <summary>
  /// Dependency for Trigger Delay Offset State
  /// </summary>
  public class TriggerDelayOffsetStateDepInfo : Common.DR.DataObjDepInfo
  {
    private IEnumParameter m_triggerSource;
    private IBooleanParameter m_triggerDelayOffsetState;
    protected static System.Type[] m_superiors = new Type[]
    {
    typeof(Agilent.SA.Measurements.TriggerSourceDepInfo),
    typeof(Agilent.SA.GPSA.Deps.PresetEventDepInfo)
    };

    /// <summary>
    /// Initializes a new instance of the TriggerDelayOffsetStateDepInfo class.
    /// </summary>
    public TriggerDelayOffsetStateDepInfo(IDataDictionary info)
      : base(info["External1 Trigger Delay"], info, m_superiors)
    {
      m_triggerDelayOffsetState = info["Trigger Offset State"] as IBooleanParameter;
      m_triggerSource = info["TriggerSource"] as IEnumParameter;
    }

    public override void Adjust()
    {
      base.Adjust();  // Default value depends on Trigger Source
      // The offset state defaults on only for the two external trigger sources.
      if ((TriggerSource)m_triggerSource.Value == TriggerSource.External2
        || (TriggerSource)m_triggerSource.Value == TriggerSource.External1)
      {
        m_triggerDelayOffsetState.Value = true;
      }
      else
      {
        m_triggerDelayOffsetState.Value = false;
      }
    }
  }

  /// <summary>
  /// Dependency for the trigger delay when it needs to be muxed to other parameters.
  /// </summary>
  public class LagacyTriggerDelayDepInfo : Common.DR.DataObjDepInfo
  {
    private static Type[] m_sups = new Type[] {
                        typeof(TriggerSourceDepInfo),
                        typeof(VideoTriggerDelayDepInfo),
                        typeof(LineTriggerDelayDepInfo),
                        typeof(RfBurstTriggerDelayDepInfo),
                        typeof(External1TriggerDelayDepInfo),
                        typeof(External2TriggerDelayDepInfo),
                        typeof(PeriodicTriggerDelayDepInfo),
    };

    /// <summary>
    /// The BBIQ delays are merged into a separate superiors list, while the constructor passes only
    /// the non-BBIQ list to the base.
    /// </summary>
    private static Type[] m_bbiqOnlySups = new Type[] {
                        typeof(BbiqMagTriggerDelayDepInfo),
                        typeof(BbiqIDemodTriggerDelayDepInfo),
                        typeof(BbiqQDemodTriggerDelayDepInfo),
                        typeof(BbiqIInputTriggerDelayDepInfo),
                        typeof(BbiqQInputTriggerDelayDepInfo),
                        typeof(BbiqAuxMagTriggerDelayDepInfo), };

    private static Type[] m_bbiqSups = Common.DR.DependencyInfo.GenerateMergedSuperiors(m_sups, m_bbiqOnlySups);
    private MuxDep m_mux;

    /// <summary>
    /// Initializes a new instance of the LagacyTriggerDelayDepInfo class.
    /// </summary>
    public LagacyTriggerDelayDepInfo(IDataDictionary dict) : base(dict["Trigger Delay"], dict, m_sups)
    {
      // Initialize our mux
      m_mux = new MuxDep((IDataObject)_externalObj, dict.SafeGet<IDataObject>("TriggerSource"));

      // Each per-source delay is added to the mux only when the dictionary holds it, so sources
      // with no parameter are not routed.
      IDataObject videoTrigDel = dict["Video Trigger Delay"] as IDataObject;
      if (videoTrigDel != null)
      {
        // Video and Video4 share the same delay object, so setting either changes both.
        m_mux.Add(TriggerSource.Video, videoTrigDel);
        m_mux.Add(TriggerSource.Video4, videoTrigDel);
      }

      IDataObject lineTrigDel = dict["Line Trigger Delay"] as IDataObject;
      if (lineTrigDel != null)
      {
        m_mux.Add(TriggerSource.Line, lineTrigDel);
      }

      IDataObject rfBurstmigTrigDel = dict["RFBurst Trigger Delay"] as IDataObject;
      if (rfBurstmigTrigDel != null)
      {
        m_mux.Add(TriggerSource.RfBurst, rfBurstmigTrigDel);
      }

      IDataObject external1TrigDel = dict["External1 Trigger Delay"] as IDataObject;
      if (external1TrigDel != null)
      {
        m_mux.Add(TriggerSource.External1, external1TrigDel);
      }

      IDataObject external2TrigDel = dict["External2 Trigger Delay"] as IDataObject;
      if (external2TrigDel != null)
      {
        m_mux.Add(TriggerSource.External2, external2TrigDel);
      }

      IDataObject bbiqMagTrigDel = dict["BBIQ Mag Trigger Delay"] as IDataObject;
      if (bbiqMagTrigDel != null)
      {
        m_mux.Add(TriggerSource.BbiqMag, bbiqMagTrigDel);
      }

      IDataObject bbiqITrigDel = dict["BBIQ I Trigger Delay"] as IDataObject;
      if (bbiqITrigDel != null)
      {
        m_mux.Add(TriggerSource.BbiqI, bbiqITrigDel);
      }

      IDataObject bbiqQTrigDel = dict["BBIQ Q Trigger Delay"] as IDataObject;
      if (bbiqQTrigDel != null)
      {
        m_mux.Add(TriggerSource.BbiqQ, bbiqQTrigDel);
      }

      IDataObject bbiqIInputTrigDel = dict["BBIQ I Input Trigger Delay"] as IDataObject;
      if (bbiqIInputTrigDel != null)
      {
        m_mux.Add(TriggerSource.BbiqIInput, bbiqIInputTrigDel);
      }

      IDataObject bbiqQInputDel = dict["BBIQ Q Input Trigger Delay"] as IDataObject;
      if (bbiqQInputDel != null)
      {
        m_mux.Add(TriggerSource.BbiqQInput, bbiqQInputDel);
      }

      IDataObject bbiqAuxmigDel = dict["BBIQ Aux Mag Trigger Delay"] as IDataObject;
      if (bbiqAuxmigDel != null)
      {
        m_mux.Add(TriggerSource.BbiqMagAux, bbiqAuxmigDel);
      }

      IDataObject perTimerTrigDel = dict["Periodic Timer Trigger Delay"] as IDataObject;
      if (perTimerTrigDel != null)
      {
        m_mux.Add(TriggerSource.Periodic, perTimerTrigDel);
      }


      // The RF source is routed to the legacy delay object itself rather than to a separate
      // per-source delay.
      IDataObject extTrigDel = dict["Trigger Delay"] as IDataObject;
      if (extTrigDel != null)
      {
        m_mux.Add(TriggerSource.Rf, extTrigDel);
      }

    }

    /// <summary>
    /// A direct write to the legacy delay is copied into every routed delay, not just the one for
    /// the current source.
    /// </summary>
    public override void FirstChange()
    {
      // Someone told the trigger delay to change
      m_mux.SetAllValues(((IDataObject)_externalObj).Value);

      // Check for negative trigger delay values.
      Agilent.SA.Measurements.TriggerDelayDepInfo.CheckNegDelay(_data, (IDataObject)_externalObj);
    }

    public override void Adjust()
    {
      // Figure out who caused the event and react accordingly
      Common.DR.DataObjDepInfo di = _dependencyResolver.Instigator as Common.DR.DataObjDepInfo;
      // A source change sets all routed delays back to the legacy value, because the source switch
      // itself changes the legacy delay and would otherwise look like an edit.
      if (di is TriggerSourceDepInfo)
      {
        // Trigger Source changed, we need to reset all values from our exernal object.  This is needed because changing 
        // the source will implicity modify the SMI.TriggerDelay value, and in turn trigger our behavior causing us to 
        // incorrectly change individual values.
        m_mux.SetAllValues(((IDataObject)_externalObj).Value);
      }
      else if (di is LineTriggerDelayDepInfo || di is RfBurstTriggerDelayDepInfo || di is External1TriggerDelayDepInfo
        || di is External2TriggerDelayDepInfo || di is PeriodicTriggerDelayDepInfo)
      {
        // The instigator isn't the trigger source, but it may be the specific one associated with the current mux,
        // so we'll force our exernal object to get set with the new value and then re-mux when we hit FirstChange.
        // NOTE:  This conditional grouping assumes that the Video Trigger doesn't need to be synced since its deps
        //        are the same as our master trigger delay.
        m_mux.SetAllValues(((IDataObject)di.ExternalObject).Value);
      }
      else
      {
        // BBIQ and any other instigators are left to the mux's own change handling.
        m_mux.HandleChange(di);
      }
    }
  }
}
