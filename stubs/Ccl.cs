// Stand-in for the instrument host framework: the common control library's SCPI error numbers
// and the exception that carries one.
using System;

namespace Keysight.Ccl.Api
{
    /// <summary>
    /// SCPI error numbers, as the standard numbers them.
    /// </summary>
    public enum ScpiStatusNumber
    {
        ExecutionError = -200,
        ParameterError = -220,
        Bad_parameter_ = -224,
        T2220_InvalidParameter = -2220,
        FileOpenErr = -256
    }

    public class InstrumentException : Exception
    {
        public ScpiStatusNumber Status { get; private set; }

        public InstrumentException(ScpiStatusNumber status, Exception inner)
            : base(status.ToString() + ": " + inner.Message, inner)
        {
            Status = status;
        }
    }
}
