using System;
using System.Threading;
using Agilent.SA.Serialize;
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
            : this(ApplicationHost.Start<RLBCApplication>("RLC"))
        {
        }

        /// <summary>The controller side for a program started otherwise (by its own Main, for the window tests).</summary>
        internal RlbcHost(RLBCApplication app)
        {
            App = app;
            Mode = (IEnumParameter)App.DataDictionary["LegacyEmuMode"];
            Gpib = ((R2D2StreamFilter)InstrumentServiceProvider.GetService<IScpiServer>().GpibHook).GpibTransportStream;
        }

        /// <summary>
        /// Enables a model behind the licence, as only a test may, and selects it; a new model
        /// presets the instrument on a worker thread (where the parser presets on a language
        /// change), which this waits for.
        /// </summary>
        public void Select(LegacyEmulationMode model)
        {
            Select(App, model);
        }

        public static void Select(RLBCApplication app, LegacyEmulationMode model)
        {
            IEnumParameter mode = (IEnumParameter)app.DataDictionary["LegacyEmuMode"];
            if (model.Equals(mode.Value))
                return;
            bool presetting = !app.Translator.PresentOnLanguageChange;
            EventHandler started = (s, e) => presetting = true;
            ISaveRecallable measurement = (ISaveRecallable)app.CurrentMeasurement.DataDictionary;
            measurement.Presetting += started;
            mode.Members[model].Enabled = true;
            mode.Value = model;
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while ((!presetting || app._inPreset) && DateTime.UtcNow < deadline)
                Thread.Sleep(10);
            measurement.Presetting -= started;
            app.Translator.WaitCommandComplete();
        }

        public void Send(string message)
        {
            Gpib.Write(message);
            Settle();
        }

        /// <summary>The reply, once the program has finished the message it answered.</summary>
        public string Query(string message)
        {
            Gpib.Write(message);
            string reply = Gpib.Read(TimeSpan.FromSeconds(10));
            Settle();
            return reply == null ? null : reply.Trim();
        }

        /// <summary>Waits until the program has taken what was written and finished the message.</summary>
        public void Settle()
        {
            Assert.True(Gpib.WaitIdle(TimeSpan.FromSeconds(10)));
            App.Translator.WaitCommandComplete();
        }

        public void Dispose()
        {
            App.Dispose();
        }
    }

    [CollectionDefinition("RLC")]
    public class RlcCollection : ICollectionFixture<RlbcHost> { }
}
