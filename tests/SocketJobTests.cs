/*
 * Runs the program with its legacy transport on a TCP socket instead of GPIB. The fixture writes a
 * registry value before starting the program and deletes the key tree on disposal. Connect opens a
 * local client whose writes each end in a line feed. Tests send legacy commands and
 * underscore-delimited control messages line by line and read the replies line by line. SocketHost
 * is a class fixture, so the three tests share one program and one setting.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Keysight.SA.Data;
using Microsoft.Win32;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// The program started with its legacy transport on the socket (R2D2FromSocket = 1), as the
    /// README says. The program serves one transport, chosen at its start, so the socket tests run
    /// in a test process of their own (the trait selects it).
    /// </summary>
    public sealed class SocketHost : IDisposable
    {
        public RLBCApplication App { get; private set; }
        public IEnumParameter Mode { get; private set; }

        public SocketHost()
        {
            // CreateSubKey opens the key if it already exists, so a value left from before is
            // overwritten.
            Registry.CurrentUser.CreateSubKey(@"Software\InstrumentHost\RLBC").SetValue("R2D2FromSocket", 1);
            App = ApplicationHost.Start<RLBCApplication>("RLC");
            Mode = (IEnumParameter)App.DataDictionary["LegacyEmuMode"];
        }

        public void Select(LegacyEmulationMode model)
        {
            RlbcHost.Select(App, model);
        }

        public TcpClient Connect(out StreamWriter writer, out StreamReader reader)
        {
            // Reads wait up to 10 s, after which ReadLine throws an IOException instead of
            // blocking.
            TcpClient client = new TcpClient("127.0.0.1", 57314) { ReceiveTimeout = 10000 };
            // AutoFlush sends each WriteLine at once, and NewLine ends every message with a single
            // line feed.
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            reader = new StreamReader(client.GetStream());
            return client;
        }

        public void Dispose()
        {
            App.Dispose();
            // Deletes the whole InstrumentHost tree, not only the subkey written above.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\InstrumentHost");
        }
    }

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
            // The type of the translator's stream hook confirms that the socket transport is in
            // use.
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
        public void SpecialMessagesReadTheStatusByteTriggerClearAndShutDown()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            StreamWriter writer;
            StreamReader reader;
            using (_host.Connect(out writer, out reader))
            {
                // RQS 32 with the bad XQZ command latches an error. The STB? reply line is read
                // and discarded.
                writer.WriteLine("SNGLS;TS;CF 300MZ;RQS 32;XQZ;STB?;");
                reader.ReadLine();
                writer.WriteLine("_READSTATUSBYTE_");
                // Under the mask 0x24, only 0x20 must be set and 0x04 must still be clear.
                Assert.Equal(0x20, int.Parse(reader.ReadLine()) & 0x24);
                writer.WriteLine("_TRIGGER_");
                writer.WriteLine("_READSTATUSBYTE_");
                // After _TRIGGER_, bit 0x04 is set.
                Assert.Equal(0x04, int.Parse(reader.ReadLine()) & 0x04);

                // The first device clear after the start is the driver's own and is ignored.
                writer.WriteLine("_DEVICECLEAR_");
                writer.WriteLine("_DEVICECLEAR_");
                writer.WriteLine("CF?;");
                // The second clear takes effect, so CF no longer reads the 300 MHz set above.
                Assert.Equal("1.3250000000E10", reader.ReadLine().Trim());
                writer.WriteLine("_READSTATUSBYTE_");
                // The clear also leaves bits 0x20 and 0x04 cleared and sets the mask to 0.
                Assert.Equal(0, int.Parse(reader.ReadLine()) & 0x24);
                writer.WriteLine("RQS?;");
                Assert.Equal("0", reader.ReadLine().Trim());

                writer.WriteLine("_SHUTDOWN_");
                // After _SHUTDOWN_ the server closes the connection, so ReadLine returns null at
                // the end of the stream.
                Assert.Null(reader.ReadLine());
            }
            // A new connection is still served afterward, and CF keeps its value.
            using (_host.Connect(out writer, out reader))
            {
                writer.WriteLine("CF?;");
                Assert.Equal("1.3250000000E10", reader.ReadLine().Trim());
            }
        }

        [Fact]
        public void AMessageCutByAResetIsDroppedAndTheNextClientIsServed()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            StreamWriter writer;
            StreamReader reader;
            using (_host.Connect(out writer, out reader))
            {
                writer.WriteLine("CF 100MZ;CF?;");
                Assert.Equal("1.00000000E8", reader.ReadLine().Trim());
            }
            // Not in a using block, because this client is closed by hand below with a reset.
            TcpClient client = _host.Connect(out writer, out reader);
            // Write rather than WriteLine, so the message has no terminator and is still
            // incomplete when the connection drops.
            writer.Write("CF 300MZ");
            // Half a second lets the partial message reach the program before the reset.
            Thread.Sleep(500);
            // Closing with a zero linger time resets the connection.
            client.Client.LingerState = new LingerOption(true, 0);
            client.Client.Close();
            using (_host.Connect(out writer, out reader))
            {
                writer.WriteLine("CF?;");
                // CF still reads the 100 MHz set by the first client, so the cut message was never
                // executed.
                Assert.Equal("1.00000000E8", reader.ReadLine().Trim());
            }
        }
    }
}
