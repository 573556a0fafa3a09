using System.IO;
using System.Net.Sockets;
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Keysight.SA.Data;
using Microsoft.Win32;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// The network hook. The program serves one transport, chosen at its start, so this runs in
    /// a test process of its own (the trait selects it).
    /// </summary>
    [Trait("Transport", "Socket")]
    public class SocketJobTests
    {
        [Fact]
        public void CenterFrequencyOverTheSocket()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\InstrumentHost\RLBC").SetValue("R2D2FromSocket", 1);
            try
            {
                RLBCApplication app = ApplicationHost.Start<RLBCApplication>("RLC");
                Assert.Equal("NetworkStreamHook", app.Translator.StreamHook.GetType().Name);
                IEnumParameter mode = (IEnumParameter)app.DataDictionary["LegacyEmuMode"];
                mode.Members[LegacyEmulationMode.HP8566B].Enabled = true;
                mode.Value = LegacyEmulationMode.HP8566B;
                app.Translator.WaitCommandComplete();

                using (TcpClient client = new TcpClient("127.0.0.1", 57314))
                {
                    client.ReceiveTimeout = 10000;
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                    StreamReader reader = new StreamReader(client.GetStream());
                    writer.WriteLine("CF 200MZ;");
                    // The reply is the router's query of the SCPI dispatcher over localhost:5025.
                    writer.WriteLine("CF?;");
                    Assert.Equal("2.00000000E8", reader.ReadLine().Trim());
                }
                app.Dispose();
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\InstrumentHost");
            }
        }
    }
}
