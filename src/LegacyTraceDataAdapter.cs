/*
 * Reads user-trace results for the legacy interface. Both methods take the shared state lock and
 * then the engine lock, the same order LegacyMathModeAdapter uses.
 */
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Rlbc
{
    public class LegacyTraceDataAdapter
    {
        private GpsaEngine m_engine;
        private IDataDictionary m_parms;
        private LegacyInstrument m_instrument;
        private object m_stateLock;

        public LegacyTraceDataAdapter(LegacyInstrument instrument, IDataDictionary data, GpsaEngine engine, object stateLock)
        {
            this.m_engine = engine;
            this.m_parms = data;
            this.m_instrument = instrument;
            this.m_stateLock = stateLock;
        }

        /// <summary>
        /// Copies at most the length of the shorter array and returns the count copied. For
        /// example, a 1001-point result into a 601-element buffer copies 601 and returns 601.
        /// </summary>
        public int GetTraceData(LegacyTraceMapping trace, double[] data)
        {
            lock (m_stateLock)
            {
                lock (m_engine)
                {
                    double[] result = m_engine.UserTraces[(int) trace].Result.Y;
                    int i = 0; 
                    for (i = 0; i < result.Length && i < data.Length;)
                    {
                        // The post-increment in the index is the loop's only step, so the for
                        // header has no iterator.
                        data[i] = result[i++];
                    }
                    return i;
                }
            }
        }

        public ITimePlots GetSpectrum(LegacyTraceMapping trace)
        {
            lock (m_stateLock)
            {
                lock (m_engine)
                {
                    // Built from the trace's Result while both locks are held.
                    Spectrum spec = new Spectrum(m_engine.UserTraces[(int)trace].Result); 
                    return spec;
                }
            }
        }
    }
}
