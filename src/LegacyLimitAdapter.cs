/*
 * Adapts four limit entries in the data dictionary and the engine's limit handler to
 * segment-by-segment editing. Entries 0 and 2 are upper limits and 1 and 3 are lower limits;
 * entries 0–1 belong to trace 1 and 2–3 to trace 2. Values arrive through EditCache into a
 * LegacyLimit cache. SegmentDone commits them into paired lower and upper LegacyXYList working
 * lists, and EditDone sorts those lists, checks that they share X values and writes the same
 * arrays to both traces. Setting CurrentSegmentIndex chooses between editing a segment and
 * appending one, with dictionary flag parameters carrying the state between calls; a dictionary
 * preset rebuilds the cache and lists.
 */
using System;
using System.Collections.Generic;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Types;
using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    internal class LegacyLimitAdapter
    {
        /// <summary>
        /// Constructor of the legacy limit adaptor.
        /// </summary>
        /// <param name="engine">A legacy GpsaEngine object.</param>
        /// <param name="stateLock">A variable lock object.</param>
        /// <param name="parms">A DataDictionary parameter collection.</param>
        public LegacyLimitAdapter(GpsaEngine engine, object stateLock, IDataDictionary parms)
        {
            m_engine = engine;
            m_stateLock = stateLock;
            m_dataDictionary = parms;
            //Reset the limit line cache at preset point.
            ((ISaveRecallable)m_dataDictionary).Presetting += OnDictPresetting;

            // The working lists start empty with the upper and lower default values;
            // OnDictPresetting rebuilds the same three objects when the dictionary presets.
            m_cache = new LegacyLimit();
            m_XY_Upper = new LegacyXYList(UPPER_DEFAULT);
            m_XY_Lower = new LegacyXYList(LOWER_DEFAULT);

            // Parameters must be resolved before ConfigureLegacyLimits and ClearLimit, which both
            // use the fields filled here.
            InitializeParameters();
            ConfigureLegacyLimits();
            // ClearLimit resets only dictionary parameters; the cache and lists built above are
            // already fresh.
            ClearLimit();
        }

        /// <summary>
        /// Only the in-memory cache and working lists are replaced; no dictionary parameter is
        /// touched here.
        /// </summary>
        private void OnDictPresetting(object sender, EventArgs arg)
        {
            m_cache = new LegacyLimit();
            m_XY_Upper = new LegacyXYList(UPPER_DEFAULT);
            m_XY_Lower = new LegacyXYList(LOWER_DEFAULT);
        }

        private void InitializeParameters()
        {
            // The flag lookups use 'as', so an entry of another type gives null, while the array
            // lookups below use casts and throw InvalidCastException on a type mismatch.
            m_needToAdd = m_dataDictionary["m_needToAdd"] as IBooleanParameter;
            m_readyForEdit = m_dataDictionary["m_readyForEdit"] as IBooleanParameter;
            m_needToRestore = m_dataDictionary["m_needToRestore"] as IBooleanParameter;
            m_editDone = m_dataDictionary["m_editDone"] as IBooleanParameter;
            m_addShowUp = m_dataDictionary["m_addShowUp"] as IBooleanParameter;
            m_currentIndex = m_dataDictionary["m_currentIndex"] as IIntParameter;

            m_limitHandler = m_engine.LimitHandler;
            m_limitLineStateArray = (IBooleanParameterArray)m_dataDictionary["LimitDisplay"];
            m_limitRelToCFArray = (IBooleanParameterArray)m_dataDictionary["LimitRelToCF"];
            m_limitRelToRefLvlArray = (IBooleanParameterArray)m_dataDictionary["LimitRelToRL"];
            m_limitTraceArray = (IIntParameterArray)m_dataDictionary["LimitTrace"];
            // Slots follow the index constants: 0 trace 1 upper, 1 trace 1 lower, 2 trace 2 upper,
            // 3 trace 2 lower; LimitX gives X for all four, lower Y comes from LimitLower and
            // upper Y from LimitUpper.
            m_limitXLower_trace1 = ((IListParameterArray)m_dataDictionary["LimitX"])[1];
            m_limitXUpper_trace1 = ((IListParameterArray)m_dataDictionary["LimitX"])[0];
            m_limitYLower_trace1 = ((IListParameterArray)m_dataDictionary["LimitLower"])[1];
            m_limitYUpper_trace1 = ((IListParameterArray)m_dataDictionary["LimitUpper"])[0];
            m_limitXLower_trace2 = ((IListParameterArray)m_dataDictionary["LimitX"])[3];
            m_limitXUpper_trace2 = ((IListParameterArray)m_dataDictionary["LimitX"])[2];
            m_limitYLower_trace2 = ((IListParameterArray)m_dataDictionary["LimitLower"])[3];
            m_limitYUpper_trace2 = ((IListParameterArray)m_dataDictionary["LimitUpper"])[2];
        }

        private void ConfigureLegacyLimits()
        {
            // Takes the state lock before the engine lock, the same order used by LimiFail and
            // RetrieveXYList.
            lock (m_stateLock)
            {
                lock (m_engine)
                {
                    // Marks which handler entries are upper limits and which are lower.
                    m_limitHandler[TRACE1_UPPER_INDEX].Upper = true;
                    m_limitHandler[TRACE1_LOWER_INDEX].Upper = false;
                    m_limitHandler[TRACE2_UPPER_INDEX].Upper = true;
                    m_limitHandler[TRACE2_LOWER_INDEX].Upper = false;
                    // Binds entries 0 and 1 to trace 1 and entries 2 and 3 to trace 2.
                    m_limitTraceArray[TRACE1_UPPER_INDEX].Value = 1;
                    m_limitTraceArray[TRACE1_LOWER_INDEX].Value = 1;
                    m_limitTraceArray[TRACE2_UPPER_INDEX].Value = 2;
                    m_limitTraceArray[TRACE2_LOWER_INDEX].Value = 2;
                    // Starts all four entries as absolute, not relative to center frequency or
                    // reference level.
                    UpdateLimitAbsRel(false);
                }
            }
        }

        /// <summary>
        /// Commits the working lists: both are indexed, the upper list sorted, the lower list
        /// reordered to match, both adjusted for flat form, and the result written to all four
        /// entries; limits are switched on only when that write succeeds.
        /// </summary>
        public void EditDone()
        {
            // Raised first so the next CurrentSegmentIndex set reloads the lists from the trace 1
            // parameters, even when the write below is refused.
            m_editDone.Value = true;
            //Assign explicit index
            m_XY_Lower.AssignIndex();
            m_XY_Upper.AssignIndex();

            //Sorting according to current trace's absolute or relative state
            m_XY_Upper.StableSort(GetLimitAbsRel());

            // Only the upper list is sorted; the lower list must follow the same permutation so
            // each lower point stays paired with its upper point.
            SortLowerAccordingToUpper();

            // A position whose indices differ means the pairing was lost, and the edit stops with
            // an exception before anything is adjusted or written.
            for (int i = 0; i < m_XY_Upper.CurrentArray.Count; i++)
            {
                if (m_XY_Lower.CurrentArray[i].index != m_XY_Upper.CurrentArray[i].index)
                {
                    throw new System.InvalidOperationException("Sort error for limit line.");
                }
            }

            m_XY_Lower.AdjustFlatArray();
            m_XY_Upper.AdjustFlatArray();

            // A false result (an empty list, unequal lengths or differing X values) leaves the
            // parameters and the on states unchanged.
            if (UpdateLimitLinePrameter())
            {
                //Turn limit ON only if it is OFF
                if (!m_limitHandler[TRACE1_UPPER_INDEX].On)
                { m_limitHandler[TRACE1_UPPER_INDEX].On = true; }
                if (!m_limitHandler[TRACE1_LOWER_INDEX].On)
                { m_limitHandler[TRACE1_LOWER_INDEX].On = true; }
                if (!m_limitHandler[TRACE2_UPPER_INDEX].On)
                { m_limitHandler[TRACE2_UPPER_INDEX].On = true; }
                if (!m_limitHandler[TRACE2_LOWER_INDEX].On)
                { m_limitHandler[TRACE2_LOWER_INDEX].On = true; }
            }
        }

        /// <summary>
        /// Each upper item's index is used as a position in the lower list; for example, upper
        /// items with indices 2, 0, 1 give a lower list made of lower items 2, 0, 1.
        /// </summary>
        private void SortLowerAccordingToUpper()
        {
            List<XYPair> _tempList = new List<XYPair>();
            foreach (XYPair item in m_XY_Upper.CurrentArray)
            {
                _tempList.Add(m_XY_Lower.CurrentArray[item.index]);
            }
            m_XY_Lower.CurrentArray = _tempList;
        }

        /// <summary>
        /// Writes only when both lists are non-empty, of equal length and equal X for X, so each
        /// lower point lies at the same X as its upper point.
        /// </summary>
        private bool UpdateLimitLinePrameter()
        {
            double[] lowerX, upperX, lowerY, upperY;
            m_XY_Lower.ToArray(out lowerX, out lowerY);
            m_XY_Upper.ToArray(out upperX, out upperY);
            if (lowerX.Length == 0 || upperX.Length == 0 || lowerX.Length != upperX.Length)
            { return false; }

            for (int j = 0; j < lowerX.Length; j++)
            {
                if (lowerX[j] != upperX[j])
                {
                    return false;
                }
            }
            // Trace 2 receives the same arrays as trace 1, so both traces carry one limit shape;
            // only the state lock is held here, not the engine lock.
            lock (m_stateLock)
            {
                m_limitXLower_trace1.Value = new SAListValue<double>(lowerX);
                m_limitXUpper_trace1.Value = new SAListValue<double>(upperX);
                m_limitYLower_trace1.Value = new SAListValue<double>(lowerY);
                m_limitYUpper_trace1.Value = new SAListValue<double>(upperY);
                m_limitXLower_trace2.Value = new SAListValue<double>(lowerX);
                m_limitXUpper_trace2.Value = new SAListValue<double>(upperX);
                m_limitYLower_trace2.Value = new SAListValue<double>(lowerY);
                m_limitYUpper_trace2.Value = new SAListValue<double>(upperY);
            }
            return true;
        }

        /// <summary>
        /// Update L1-L4 'relative to current state
        /// </summary>
        public void UpdateLimitAbsRel(bool relState)
        {
            // Both relative flags are set together, to one value, on all four entries, which
            // GetLimitAbsRel relies on.
            m_limitRelToCFArray[TRACE1_UPPER_INDEX].Value = relState;
            m_limitRelToCFArray[TRACE1_LOWER_INDEX].Value = relState;
            m_limitRelToCFArray[TRACE2_UPPER_INDEX].Value = relState;
            m_limitRelToCFArray[TRACE2_LOWER_INDEX].Value = relState;
            m_limitRelToRefLvlArray[TRACE1_UPPER_INDEX].Value = relState;
            m_limitRelToRefLvlArray[TRACE1_LOWER_INDEX].Value = relState;
            m_limitRelToRefLvlArray[TRACE2_UPPER_INDEX].Value = relState;
            m_limitRelToRefLvlArray[TRACE2_LOWER_INDEX].Value = relState;
        }

        /// <summary>
        /// Get L1 'relative to current state' for flat array sort decision
        /// </summary>
        public bool GetLimitAbsRel()
        {
            // Entry 0's flag stands for all four because UpdateLimitAbsRel keeps them equal;
            // EditDone passes it to StableSort.
            return m_limitRelToCFArray[TRACE1_UPPER_INDEX].Value;
        }

        /// <summary>
        /// Reduces the four pass/fail results to a code: 0 when testing is off or nothing failed, 1
        /// when only a lower limit failed, 2 when only an upper limit failed, 3 when both did; e.g.
        /// trace 2 lower failing with both uppers passing gives 1.
        /// </summary>
        public int LimiFail()
        {
            lock (m_stateLock)
            {
                lock (m_engine)
                {
                    //If Limit Line Failed:
                    if (m_limitHandler.TestLimits)
                    {
                        // lowerPass becomes true when either lower entry reports Fail, and
                        // upperPass likewise for the upper entries.
                        bool lowerPass = false;
                        bool upperPass= false;
                        //If LOWER trace limit failed
                        if (m_limitHandler[TRACE1_LOWER_INDEX].PassFail == LimitPassEnum.Fail
                            || m_limitHandler[TRACE2_LOWER_INDEX].PassFail == LimitPassEnum.Fail)
                        {
                            lowerPass = true;
                        }
                        //If UPPER trace limit failed
                        if (m_limitHandler[TRACE1_UPPER_INDEX].PassFail == LimitPassEnum.Fail
                            || m_limitHandler[TRACE2_UPPER_INDEX].PassFail == LimitPassEnum.Fail)
                        {
                            upperPass = true;
                        }
                        if (lowerPass && upperPass)
                        {
                            return 3;
                        }
                        else if (!lowerPass && upperPass)
                        {
                            return 2;
                        }
                        else if (lowerPass && !upperPass)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }
            // Reached only when limit testing is off.
            return 0;
        }

        /// <summary>
        /// Gets or sets whether the current legacy limit is flat.
        /// </summary>
        public bool IsFlat
        {
            // Passed as the flat argument to ModifyElement and AddElement in SegmentDone; cleared
            // by ClearLimitLine.
            get
            {
                return _isFlat;
            }
            set
            {
                _isFlat = value;
            }
        }

        /// <summary>
        /// Write-only selector that sets add or edit mode for the following EditCache and
        /// SegmentDone calls; the value is a zero-based segment position, clamped when editing.
        /// </summary>
        public int CurrentSegmentIndex
        {
            set
            {
                // When an edit was just committed, the lists are reloaded from the trace 1
                // parameters, so the segment count reflects what was written. RetrieveXYList
                // returns -1 when the lower and upper lengths differ; the kept lists' length is
                // used then.
                int len = 0;
                if (m_editDone.Value == true)
                {
                    m_editDone.Value = false;
                    len = RetrieveXYList();
                    if (len < 0)
                    {
                        len = m_XY_Lower.Length;
                    }
                }
                else
                {
                    len = m_XY_Lower.Length;
                }
                // A pending add request from PrepareForAdding is consumed here: an index at or
                // past the end selects appending, while an index inside the list selects that
                // segment for editing.
                if (m_addShowUp.Value == true)
                {
                    m_addShowUp.Value = false;
                    if (len == 0)
                    {
                        m_needToAdd.Value = true;
                        m_readyForEdit.Value = true;
                    }
                    // For example, with 3 segments an index of 3 or 5 appends, and an index of 1
                    // edits segment 1.
                    if (value >= len)
                    {
                        m_needToAdd.Value = true;
                        m_readyForEdit.Value = true;
                    }
                    else
                    {
                        m_needToAdd.Value = false;
                        m_readyForEdit.Value = true;
                        m_currentIndex.Value = AdjustIndexForEdit(len, value);
                    }
                }
                else
                {
                    // Without an add request the index always selects an existing segment; an
                    // empty list leaves nothing to edit, so editing is disabled and the cache and
                    // restore flag are left untouched.
                    m_needToAdd.Value = false;
                    if (len == 0)
                    {
                        m_readyForEdit.Value = false;
                        return;
                    }
                    m_currentIndex.Value = AdjustIndexForEdit(len, value);
                    m_readyForEdit.Value = true;
                }
                // needToRestore mirrors readyForEdit so that, when editing an existing segment,
                // the first EditCache call loads that segment's values before applying its own.
                m_cache.RestoreDefault();
                if (m_readyForEdit.Value)
                {
                    m_needToRestore.Value = true;
                }
                else
                {
                    m_needToRestore.Value = false;
                }
            }
        }

        /// <summary>
        /// Clamps index into 0..len-1; with len 4, index -2 gives 0 and index 7 gives 3.
        /// </summary>
        private int AdjustIndexForEdit(int len, int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= len)
            {
                index = len - 1;
            }
            return index;
        }

        /// <summary>
        /// Rebuilds the working lists from the trace 1 parameters and returns the segment count;
        /// returns 0 when both X lists are empty and -1 when their lengths differ, and in both
        /// cases the current working lists are kept.
        /// </summary>
        private int RetrieveXYList()
        {
            LegacyXYList xyList_U = new LegacyXYList(UPPER_DEFAULT);
            LegacyXYList xyList_L = new LegacyXYList(LOWER_DEFAULT);
            double[] lowerX, upperX, lowerY, upperY;
            lock (m_stateLock)
            {
                lock (m_engine)
                {
                    // Copies are taken under both locks, in the usual order, and the lists are
                    // built after the locks are released.
                    lowerX = (double[])m_limitXLower_trace1.Value.ToArray();
                    lowerY = (double[])m_limitYLower_trace1.Value.ToArray();
                    upperX = (double[])m_limitXUpper_trace1.Value.ToArray();
                    upperY = (double[])m_limitYUpper_trace1.Value.ToArray();
                }
            }
            if ((lowerX.Length + upperX.Length) == 0)
            {
                return 0;
            }
            else if (lowerX.Length != upperX.Length)
            { return -1; }
            else
            {
                for (int i = 0; i < lowerX.Length; i++)
                {
                    // Points are added in stored order with false as the flat argument, whatever
                    // IsFlat holds.
                    xyList_L.AddElement(new XYPair(lowerX[i], lowerY[i]), false);
                    xyList_U.AddElement(new XYPair(upperX[i], upperY[i]), false);
                }
            }
            m_XY_Lower = xyList_L;
            m_XY_Upper = xyList_U;

            return lowerX.Length;
        }

        /// <summary>
        /// Only raises the add request; CurrentSegmentIndex or EditCache consumes and clears it.
        /// </summary>
        public void PrepareForAdding()
        {
            //Operation for SCPI_LIM:SEGMent:ADD
            if (!m_addShowUp.Value)
            {
                m_addShowUp.Value = true;
            }
        }

        /// <summary>
        /// Applies one value to the cache: LIMF sets the segment start, LIMU the upper limit and
        /// LIML the lower limit, matched without regard to case; other commands change nothing, and
        /// nothing is applied while editing is not ready.
        /// </summary>
        public void EditCache(double val, string cmd)
        {
            // A pending add request puts the adapter straight into append mode with a cleared
            // cache, and clears editDone so the next index set does not reload the lists.
            if (m_addShowUp.Value == true)
            {
                m_addShowUp.Value = false;
                m_needToAdd.Value = true;
                m_readyForEdit.Value = true;
                if (m_editDone.Value)
                {
                    m_editDone.Value = false;
                }
                m_cache.RestoreDefault();
            }

            if (m_readyForEdit.Value == false)
            { return; }

            // When editing an existing segment its stored values are loaded once, so fields not
            // given by later commands keep their old values at SegmentDone.
            if (m_needToAdd.Value == false && m_needToRestore.Value == true)
            {
                SetCurrentSegmentToCache();
            }

            switch (cmd.ToUpper())
            {
                case "LIMF":
                    m_cache.SegmentStart = val;
                    break;
                case "LIMU":
                    m_cache.LimitUpper = val;
                    break;
                case "LIML":
                    m_cache.LimitLower = val;
                    break;
            }
        }

        /// <summary>
        /// Reads the selected segment at m_currentIndex; the start comes from the lower list, since
        /// SegmentDone writes one start as X into both lists.
        /// </summary>
        private void SetCurrentSegmentToCache()
        {
            double[] lowerX, upperX, lowerY, upperY;
            m_XY_Lower.ToArray(out lowerX, out lowerY);
            m_XY_Upper.ToArray(out upperX, out upperY);
            // With no segments, editing is switched off and the restore flag stays raised.
            if (lowerX.Length == 0)
            {
                m_readyForEdit.Value = false;
                return;
            }
            m_cache.SegmentStart = lowerX[m_currentIndex.Value];
            m_cache.LimitLower = lowerY[m_currentIndex.Value];
            m_cache.LimitUpper = upperY[m_currentIndex.Value];
            // Cleared so later EditCache calls for this segment do not overwrite values already
            // set.
            m_needToRestore.Value = false;
        }

        /// <summary>
        /// Commits the cache as one segment whose two points share the cached start as X, replacing
        /// the selected segment or appending, by needToAdd; sorting and writing to the dictionary
        /// wait for EditDone.
        /// </summary>
        public void SegmentDone()
        {
            if (m_readyForEdit.Value == false)
            { return; }

            // Cleared first so a repeated call, or further EditCache values, do nothing until a
            // new index or add request enables editing again.
            m_readyForEdit.Value = false;

            XYPair lowerPair = new XYPair(m_cache.SegmentStart, m_cache.LimitLower);
            XYPair upperPair = new XYPair(m_cache.SegmentStart, m_cache.LimitUpper);

            if (m_needToAdd.Value == false)
            {
                m_XY_Lower.ModifyElement(lowerPair, m_currentIndex.Value, IsFlat);
                m_XY_Upper.ModifyElement(upperPair, m_currentIndex.Value, IsFlat);
            }
            else
            {
                // Add mode lasts for one segment only.
                m_needToAdd.Value = false;
                m_XY_Lower.AddElement(lowerPair, IsFlat);
                m_XY_Upper.AddElement(upperPair, IsFlat);
            }
        }

        /// <summary>
        /// Turns off every entry of the limit display array, including any beyond the four this
        /// class configures.
        /// </summary>
        public void DisableLimitTest()
        {
            System.Collections.IEnumerator loopEnum = m_limitLineStateArray.GetEnumerator();
            while (loopEnum.MoveNext())
            {
                // Writes only entries that are on.
                if (((IBooleanParameter)loopEnum.Current).Value == true)
                {
                    ((IBooleanParameter)loopEnum.Current).Value = false;
                }
            }
        }

        /// <summary>
        /// Switches on the display of entries 0 to 3 and switches off any further entries.
        /// </summary>
        public void EnableLimitTest()
        {
            for (int i = 0; i < m_limitLineStateArray.Size; i++)
            {
                if (i == 0 || i == 1 || i == 2 || i == 3)
                {
                    m_limitLineStateArray[i].Value = true;
                }
                else
                {
                    m_limitLineStateArray[i].Value = false;
                }
            }
        }

        /// <summary>
        /// Reports whether the limit handler is testing limits, as 1.0 or 0.0.
        /// </summary>
        public double TestLimits()
        {
            return m_limitHandler.TestLimits ? 1.0 : 0.0;
        }

        /// <summary>
        /// Full reset: dictionary parameters to defaults, working lists and cache emptied, all
        /// limit displays off and the flat flag cleared.
        /// </summary>
        public void ClearLimitLine()
        {
            ClearLimit();
            ClearCache();
            // Runs after ClearLimit, so the display entries end up off whatever their defaults
            // are.
            DisableLimitTest();
            _isFlat = false;
        }

        /// <summary>
        /// Resets the display of entries 0 to 3, all eight coordinate lists and the editing state
        /// parameters to their defaults; the working lists and cache are not touched.
        /// </summary>
        private void ClearLimit()
        {
            //Assign initialized value
            IDataObject[] limitParameters = new IDataObject[]{
                                                                                    m_limitLineStateArray[1],
                                                                                    m_limitLineStateArray[0],
                                                                                    m_limitLineStateArray[3],
                                                                                    m_limitLineStateArray[2],
                                                                                    m_limitXLower_trace1,
                                                                                    m_limitXLower_trace2,
                                                                                    m_limitXUpper_trace1,
                                                                                    m_limitXUpper_trace2,
                                                                                    m_limitYLower_trace1,
                                                                                    m_limitYLower_trace2,
                                                                                    m_limitYUpper_trace1,
                                                                                    m_limitYUpper_trace2,
                                                                                    m_needToAdd,
                                                                                    m_readyForEdit,
                                                                                    m_needToRestore,
                                                                                    m_editDone,
                                                                                    m_addShowUp,
                                                                                    m_currentIndex
                                                                                    };

            foreach (IDataObject dr in limitParameters)
            {
                // A parameter is written only when the != test finds its Value unequal to its
                // DefaultValue.
                if (dr.Value != dr.DefaultValue)
                {
                    dr.Value = dr.DefaultValue;
                }
            }
        }

        /// <summary>
        /// Resets only the editing state: the flag and index parameters, the two working lists and
        /// the cache; coordinate parameters are left as they are.
        /// </summary>
        private void ClearCache()
        {
            IDataObject[] cacheParameters = new IDataObject[]{
                                                                                    m_needToAdd,
                                                                                    m_readyForEdit,
                                                                                    m_needToRestore,
                                                                                    m_editDone,
                                                                                    m_addShowUp,
                                                                                    m_currentIndex
                                                                                    };
            foreach (IDataObject dr in cacheParameters)
            {
                if (dr.Value != dr.DefaultValue)
                {
                    dr.Value = dr.DefaultValue;
                }
            }

            m_XY_Lower = new LegacyXYList(LOWER_DEFAULT);
            m_XY_Upper = new LegacyXYList(UPPER_DEFAULT);
            m_cache.RestoreDefault();
        }
        /// <summary>
        /// Used by SET_FLAT_LIM_SEG_CACHE command to retrieve    limit  data from data dictionary
        /// </summary>
        public double[] RetriveLimitFormDataDict(string param)
        {
            // Keys name the axis, lower or upper, and the trace; any key not listed, including
            // YU2, returns the trace 2 upper Y values.
            switch (param)
            {
                case "XL1":
                    return (double[])m_limitXLower_trace1.Value.ToArray();
                case "YL1":
                    return (double[])m_limitYLower_trace1.Value.ToArray();
                case "XU1":
                    return (double[])m_limitXUpper_trace1.Value.ToArray();
                case "YU1":
                    return (double[])m_limitYUpper_trace1.Value.ToArray();
                case "XL2":
                    return (double[])m_limitXLower_trace2.Value.ToArray();
                case "YL2":
                    return (double[])m_limitYLower_trace2.Value.ToArray();
                case "XU2":
                    return (double[])m_limitXUpper_trace2.Value.ToArray();
                default:
                    return (double[])m_limitYUpper_trace2.Value.ToArray();
            }
        }
    #region Private Fields
        /// <summary>
        /// Slot positions of the four limit entries in every dictionary parameter array and in the
        /// limit handler.
        /// </summary>
        private const int TRACE1_UPPER_INDEX = 0;
        private const int TRACE1_LOWER_INDEX = 1;
        private const int TRACE2_UPPER_INDEX = 2;
        private const int TRACE2_LOWER_INDEX = 3;
        /// <summary>
        /// Initial values given to the upper and lower working lists.
        /// </summary>
        private const int UPPER_DEFAULT = 50;
        private const int LOWER_DEFAULT = -175;

        /// <summary>
        /// Dictionary-held editing state shared between calls: add mode, edit enabled, segment
        /// still to load into the cache, edit committed, and add request pending.
        /// </summary>
        private IBooleanParameter m_needToAdd;
        private IBooleanParameter m_readyForEdit;
        private IBooleanParameter m_needToRestore;
        private IBooleanParameter m_editDone;
        private IBooleanParameter m_addShowUp;
        /// <summary>
        /// Zero-based position of the segment being edited.
        /// </summary>
        private IIntParameter m_currentIndex;

        private GpsaEngine m_engine;
        /// <summary>
        /// Taken before the engine lock wherever both are held.
        /// </summary>
        private object m_stateLock;
        private IDataDictionary m_dataDictionary;
        private IBooleanParameterArray m_limitLineStateArray;
        private IBooleanParameterArray m_limitRelToCFArray;
        private IBooleanParameterArray m_limitRelToRefLvlArray;
        private IIntParameterArray m_limitTraceArray;
        private IListParameter m_limitXUpper_trace1;
        private IListParameter m_limitXLower_trace1;
        private IListParameter m_limitYUpper_trace1;
        private IListParameter m_limitYLower_trace1;
        private IListParameter m_limitXUpper_trace2;
        private IListParameter m_limitXLower_trace2;
        private IListParameter m_limitYUpper_trace2;
        private IListParameter m_limitYLower_trace2;
        /// <summary>
        /// Working copies of the limit points, edited segment by segment and written to the
        /// dictionary only by EditDone; reset and reload replace them rather than clear them.
        /// </summary>
        private LegacyXYList m_XY_Upper;
        private LegacyXYList m_XY_Lower;
        /// <summary>
        /// Holds the start and the two limit values of the segment being edited until SegmentDone.
        /// </summary>
        private LegacyLimit m_cache;
        private LimitHandler m_limitHandler;
        /// <summary>
        /// Flat argument for the list updates in SegmentDone.
        /// </summary>
        private bool _isFlat;
    #endregion
    }
}
