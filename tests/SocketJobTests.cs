using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Agilent.SA.Serialize;
using Keysight.SA.Data;
using Microsoft.Win32;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// The program started to take its commands from the socket. Its network hook keeps its
    /// sockets and reader thread for the process, so the tests of the class share one start.
    /// </summary>
    public sealed class SocketHost : IDisposable
    {
        public SocketHost()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\InstrumentHost\RLBC").SetValue("R2D2FromSocket", 1);
            App = ApplicationHost.Start<RLBCApplication>("RLC");
        }

        public RLBCApplication App { get; private set; }

        /// <summary>Enables and selects a model, waiting for the preset it starts on a worker thread.</summary>
        public void Select(LegacyEmulationMode model)
        {
            IEnumParameter mode = (IEnumParameter)App.DataDictionary["LegacyEmuMode"];
            if (model.Equals(mode.Value))
                return;
            bool presetting = false;
            EventHandler started = (s, e) => presetting = true;
            ((ISaveRecallable)App.CurrentMeasurement.DataDictionary).Presetting += started;
            mode.Members[model].Enabled = true;
            mode.Value = model;
            for (DateTime end = DateTime.UtcNow.AddSeconds(10); (!presetting || App._inPreset) && DateTime.UtcNow < end; )
                Thread.Sleep(10);
            ((ISaveRecallable)App.CurrentMeasurement.DataDictionary).Presetting -= started;
            App.Translator.WaitCommandComplete();
        }

        /// <summary>A client of the legacy port: newline-terminated messages, a reply a line.</summary>
        public TcpClient Connect(out StreamWriter writer, out StreamReader reader)
        {
            TcpClient client = new TcpClient("127.0.0.1", 57314) { ReceiveTimeout = 10000 };
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            reader = new StreamReader(client.GetStream());
            return client;
        }

        public void Dispose()
        {
            App.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\InstrumentHost");
        }
    }

    /// <summary>
    /// The network hook. The program serves one transport, chosen at its start, so this runs in
    /// a test process of its own (the trait selects it).
    /// </summary>
    [Trait("Transport", "Socket")]
    public class SocketJobTests : IClassFixture<SocketHost>
    {
        readonly SocketHost _host;

        public SocketJobTests(SocketHost host)
        {
            _host = host;
        }

        [Fact]
        public void CenterFrequencyOverTheSocket()
        {
            Assert.Equal("NetworkStreamHook", _host.App.Translator.StreamHook.GetType().Name);
            _host.Select(LegacyEmulationMode.HP8566B);

            StreamWriter writer;
            StreamReader reader;
            using (_host.Connect(out writer, out reader))
            {
                writer.WriteLine("CF 200MZ;");
                // The reply is the router's query of the SCPI dispatcher over localhost:5025.
                writer.WriteLine("CF?;");
                Assert.Equal("2.00000000E8", reader.ReadLine().Trim());
            }
        }

        [Fact]
        public void DeviceClearOverTheSocket()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            IDoubleParameter cf = (IDoubleParameter)_host.App.CurrentMeasurement.DataDictionary["Center Frequency"];

            StreamWriter writer;
            StreamReader reader;
            using (_host.Connect(out writer, out reader))
            {
                writer.WriteLine("CF 10MZ;RQS 32;XQZ;");
                writer.WriteLine("_READSTATUSBYTE_");
                Assert.Equal(0x20, int.Parse(reader.ReadLine()) & 0x20);
                // A client opens with a clear, which the program ignores.
                writer.WriteLine("_DEVICECLEAR_");
                writer.WriteLine("_DEVICECLEAR_");
                writer.WriteLine("RQS?;");
                Assert.Equal("0", reader.ReadLine().Trim());
                Assert.Equal(cf.DefaultValue, cf.Value);
                writer.WriteLine("ERR?;");
                Assert.Equal("0", reader.ReadLine().Trim());
            }
        }
    }
}
