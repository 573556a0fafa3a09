namespace Agilent.SA.Rlbc
{
    public enum Languages
    {
        HP8560,
        HP8566B,
        HP8568,
        HP8590,
        SCPI,
        RLC
    };

    public enum LogLevel
    { 
        /// <summary>
        /// Each level is a single bit so levels can be combined with bitwise OR.
        /// </summary>
        CommandErrors = 0x00001,
        ParameterErrors = 0x00002,
        Comments = 0x00004,
        Commands = 0x00008,
        ParserIO = 0x00010,
        ScpiIO = 0x00020,
        State = 0x00040,
        StatusByte = 0x00080,
        /// <summary>
        /// The value 0xFF sets all eight bits from CommandErrors through StatusByte.
        /// </summary>
        All = 0x000FF
    }

    public enum LegacyMarkerMode
    {
        Off,
        Normal,
        Delta,
        Fixed,
        OffMarkerMode = Off
    }

    // note: this is labeled as reference/delta
    // on some legacy instruments that label it marker 1/2
    // Marker M1 is the reference marker
    // Marker M2 is the delta marker
    public enum LegacyMarkerPair
    {
        /// <summary>
        /// The numeric value 0 must stay in this position, with Delta following it at 1.
        /// </summary>
        Reference, // IMPORTANT: must match M1 or 1
        Delta      // IMPORTANT: must match M2 or 2
    }

    // PSN = phase noise
    public enum LegacyMarkerType { PSN, FIXED, AMP, NDB }

    public enum LegacyTraceState
    {
        /// <summary>
        /// Enumerator order sets the numeric values, so new states belong at the end.
        /// </summary>
        ClearWrite,  // Normal
        MaxHold,
        View, 
        Blank,
        MinHold,
        Average
    }
}
