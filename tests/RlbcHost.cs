using System;
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.ScpiServer;
using Keysight.Ccl.Api.UI.Scpi.IO;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// The program as the host starts it, once for the tests that share it, talked to through
    /// the controller side of its GPIB port.
    /// </summary>
    public sealed class RlbcHost : IDisposable
    {
        public RLBCApplication App { get; private set; }
        public IEnumParameter Mode { get; private set; }
        public Gpib488Stream Gpib { get; private set; }

        public RlbcHost()
        {
            App = ApplicationHost.Start<RLBCApplication>("RLC");
            Mode = (IEnumParameter)App.DataDictionary["LegacyEmuMode"];
            Gpib = ((R2D2StreamFilter)InstrumentServiceProvider.GetService<IScpiServer>().GpibHook).GpibTransportStream;
        }

        /// <summary>Enables a model behind the licence, as only a test may, and selects it.</summary>
        public void Select(LegacyEmulationMode model)
        {
            Mode.Members[model].Enabled = true;
            Mode.Value = model;
            App.Translator.WaitCommandComplete();
        }

        public void Send(string message)
        {
            Gpib.Write(message);
            Assert.True(Gpib.WaitIdle(TimeSpan.FromSeconds(10)));
            App.Translator.WaitCommandComplete();
        }

        public string Query(string message)
        {
            Gpib.Write(message);
            string reply = Gpib.Read(TimeSpan.FromSeconds(10));
            return reply == null ? null : reply.Trim();
        }

        public void Dispose()
        {
            App.Dispose();
        }
    }

    [CollectionDefinition("RLC")]
    public class RlcCollection : ICollectionFixture<RlbcHost> { }
}
