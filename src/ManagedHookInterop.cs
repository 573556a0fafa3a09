namespace Agilent.SA.Rlbc
{
    using System;
    
    /// <summary>
    /// Selects whether a command is normal or an active function command.
    /// </summary>
    public enum CmdType { Normal, ActiveFunction };

    public enum CmdAction
    {
        /// <summary>
        /// These values name the kind of parse or handling applied to a command definition.
        /// </summary>
        Regex, Function, Query, Numeric,
        Action, // no user parameter

        xSAActiveFunction, // SA specific
        CaseSensitive, // whether regex match is case sensitive
        CommandType, // normal, or active function command
    };
}
