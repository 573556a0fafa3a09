using System;

using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{

  /// <summary>
  /// This class stores the active function.
  /// Cannot make SmiFunctionSelect an RlbcParameter because then it would
  /// show up in STATE or Data Collection.
  /// When the final 856x goes away, this entire class can also be removed.
  /// </summary>
  internal class LegacyActiveFunction
  {
    #region Events
    public event EventHandler ActiveFunctionChanged;
    #endregion

    #region Properties
    /// <summary>
    /// Setting the function always raises ActiveFunctionChanged, even when the same parameter is
    /// set again.
    /// </summary>
    public IParameter Function
    {
      get
      {
        return (m_activeFunction);
      }
      set
      {
        m_activeFunction = value;
        if (ActiveFunctionChanged != null)
          ActiveFunctionChanged(this, EventArgs.Empty);
      }
    }
    #endregion

    private IParameter m_activeFunction;
  }
}
