using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Agilent.SA.Rlbc;
using System.Net.Sockets;
using System.Threading;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// I/O that uses TCPIP.SOCKET. 1 hardcoded port for messages and 1 port for SCPI comands that are combinatoric for
    /// tasks where we need to reply faster (arnt' queued up with messages). 
    /// </summary>
	class NetworkStreamHook : StreamHook
	{
        /// <summary>
        /// Hardcoded port number
        /// </summary>
        private static int PORT = 57314;
        private static int SCPIPORT = 5025;
        private static string SCPIHOST = "localhost";


        /// <summary>
        /// Listener object
        /// </summary>
        private static Socket listeningSocket = null;
        /// <summary>
        /// Socket connection
        /// </summary>
        private static Socket dataSocket = null;

        private static Socket scpiSocket = null;





		private static ManualResetEvent waitForCommand;

        /// <summary>
        /// Constructor, set control objects.
        /// </summary>
        public  NetworkStreamHook():base()
        {

            messageByte			= new List<byte>();
            waitForCommand							= new ManualResetEvent(false);
		}

        /// <summary>
        /// Attach to stream, create socket.
        /// </summary>
        /// <returns></returns>
        public  override int AttachToStream()
        {			
			lock ( this )
			{
				base.AttachToStream();
                    if (listeningSocket == null)
                    {
                        listeningSocket = CreateListeningSocket();
                    }
                    if (scpiSocket == null)
                    {
                        scpiSocket = CreateScpiSocket();
                    }

                    isAttached = true;

                    if ( hookThread == null )
                    {
                        hookThreadStart = new ThreadStart(threadEntry);
                        hookThread = new Thread(hookThreadStart);	
                        hookThread.Name = "R2D2NetworkHookThread";
                        // set it so we won't wait until it's ready
                        m_StreamReady.Reset();
                        hookThread.Start();
                        m_StreamReady.WaitOne();
                    }
			}
			return 1;
		}

        /// <summary>
        /// Release thread and socket.
        /// </summary>
        /// <returns></returns>
        public  override int ReleaseFromStream()
        {
            lock (this)
            {
                CloseScpiSocket();
                return base.ReleaseFromStream();
            }
		}

        /// <summary>
        ///  Runnable for thread.
        /// </summary>
        private void threadEntry()
        {
            try
            {
                while ( isAttached )
                {
                    receiveNetworkMessage();
                }
            }
            catch ( Exception e )
            {
                TextFileLog.LogState("Error Detected : " + e.ToString(), DateTime.Now);
                lastError = e;
                RaiseErrorDetected();
            }
            finally
            {
                hookThread = null;
            }
        }

        #region Listener
        /// <summary>
        /// Receives an incoming message from the Remote Progamming Language Extension.
        /// When using the receive byte by byte the receive method will return with a 1, when
        /// using this overload of the receive it does not. Actually when it does recieve something
        /// it returns the number of bytes it recieved...I made the assumption that when it got 1 it would
        /// return with 1 byte. This went against what the MSDN example said and burned me.
        /// </summary>
        private void receiveNetworkMessage()
        {
            Int32 inBuffPos = 0;
			Int32 received = 0;
			string msg;
				
            // One byte buffer for read
            Byte[] tmpByte = new Byte[1];

            try
            {
                // Gate. later pulse to say that the stream is ready.
                m_StreamReady.Set();

                // If the socket isn't connected then connect
                if ( dataSocket == null )
                {
                    TextFileLog.LogState("Waiting for connection", DateTime.Now);

                    dataSocket = listeningSocket.Accept();
                    dataSocket.Blocking = true;
                    TextFileLog.LogState("Connection found : " + dataSocket.RemoteEndPoint.ToString(), DateTime.Now);
                }

                // reset events
                waitForCommand.Reset();

                // Verify our socket exists and is connected.
                if (dataSocket != null && dataSocket.Connected )
                {
                    // Receive first byte to ensure no a zero read.
                    dataSocket.Receive(tmpByte, 1, SocketFlags.None);
                    TextFileLog.LogState("Reading byte : " + tmpByte[0], DateTime.Now);

                    // We try to read until we have read a whole string terminated with \n. Upon each successful
					//	read received will be = 1
                    while (dataSocket.Connected )
                    {
                        if ( inBuffPos >= inBuff.Length )
                        {
                            TextFileLog.LogState("Message exceeds input buffer of " + inBuff.Length.ToString() + " bytes", DateTime.Now);
                            CloseDataSocket();
                            inBuffPos = 0;
                            break; // don't bother with the rest
                        }

                        // Save byte to the unparsed input buffer					
                        inBuff[inBuffPos++] = tmpByte[0];

                        // check for a \n, if so...stop
						received = dataSocket.Receive(tmpByte, 1, SocketFlags.None);
                        TextFileLog.LogState("Reading byte : " + tmpByte[0], DateTime.Now);

						if ( received == 0 )
						{
                            TextFileLog.LogState("Read Zero Bytes", DateTime.Now);
							CloseDataSocket();
							inBuffPos = 0;
							break; // don't bother with the rest
						}

						if ( tmpByte[0] == (int)'\n' )
						{
                            TextFileLog.LogState("Terminator Found", DateTime.Now);
							break;
						}
                    }
                }
				else
				{
					CloseDataSocket();
				}
            }
            catch ( Exception e )
            {
                TextFileLog.LogState("Error Detected : " + e.ToString(), DateTime.Now);
                CloseDataSocket();
                inBuffPos = 0;
                lastError = e;
                RaiseErrorDetected();
            }

            if ( inBuffPos == 0 ) 
				return; // no data

            // Convert the ascii
            msg = ascii.GetString(inBuff,0,inBuffPos).Trim();
            TextFileLog.LogState("Parsing : " + msg, DateTime.Now);

			if ( msg == "_SHUTDOWN_" )
			{
				if ( dataSocket != null )
				{
					CloseDataSocket();
				}
			}
			else if ( msg == "_DEVICECLEAR_" )
			{
				RaiseDeviceClearInitiated(DateTime.Now);
				RaiseDeviceClearCompleting(DateTime.Now);
			}
            else if (msg == "_TRIGGER_")
            {
                RaiseTriggerDetected(DateTime.Now);
            }
            else if (msg=="_READSTATUSBYTE_")
            {
                RaisePushStatusByte(DateTime.Now);

            }
			else
			{
                try
                {
                    RaiseMessageReady(new Tuple<string, List<byte>>(msg, messageByte), DateTime.Now);
                }
                finally
                {
                    // we need to make sure we reset the wait for command event no matter what, when something else broke,
                    //   e.g. error text was not found and error was never thrown, well, we don't want to deadlock out of communications.
				    waitForCommand.Set();
                }
			}
        }
        #endregion Listener

        private void CloseDataSocket()
        {
            if(dataSocket != null)
            {
                TextFileLog.LogState("Closing Data Socket", DateTime.Now);
                dataSocket.LingerState = new LingerOption( false, 0 );
                try
                {
                    dataSocket.Shutdown( SocketShutdown.Both );
                }
                catch ( SocketException )
                {
                }
                dataSocket.Close();
                dataSocket = null;
            }
        }
        private void CloseScpiSocket()
        {
            if(scpiSocket != null)
            {
                TextFileLog.LogState("Closing Scpi Socket", DateTime.Now);
                scpiSocket.LingerState = new LingerOption( false, 0 );
                scpiSocket.Shutdown( SocketShutdown.Both );
                scpiSocket.Close();
                scpiSocket = null;
            }
        }


        /// <summary>
        /// Create the socket to the Scpi server
        /// </summary>
        /// <returns></returns>
        private Socket CreateScpiSocket()
        {
            try
            {
                TextFileLog.LogState("Creating SCPI Socket to " + SCPIHOST, DateTime.Now);
                scpiSocket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

                scpiSocket.Connect(SCPIHOST, SCPIPORT);
                scpiSocket.Blocking = true;
                return scpiSocket;
            }
            catch ( Exception e )
            {
                TextFileLog.LogState("Error Detected : " + e.ToString(), DateTime.Now);
                return null;
            }
        }

        /// <summary>
        /// Create a blocking listening socket
        /// </summary>
        /// <returns></returns>
        private Socket CreateListeningSocket()
        {
            TextFileLog.LogState("Creating Listening Socket", DateTime.Now);
            Socket mainSock = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

            mainSock.Bind(new IPEndPoint( IPAddress.Any, PORT ));
            mainSock.Blocking = true;
            mainSock.Listen(1);

            return mainSock;
        }


        #region PutOutput
        /// <summary>
        /// Sends a byte array to Remote Programming Language Extension.
        /// </summary>
        /// <param name="data">Array of output data</param>
        /// <param name="length">Length of output data</param>
        public override void ToTransport(byte[] data,int length)
        {
			lock ( this )
			{
                if (dataSocket != null)
                {
                    TextFileLog.LogState("Sending " + length.ToString() + " bytes", DateTime.Now);
                    dataSocket.Send(data, length, SocketFlags.None); //Out to transport

                }
			}
		}

        /// <summary>
        /// Sends a string to the Remote Programming Language Extension.
        /// </summary>
        /// <param name="data">String output data</param>
        public override void ToTransport(string data)
        {
			lock ( this )
			{
				data += terminator;
                byte[] buffManaged = ascii.GetBytes(data);
                if (dataSocket != null)
                {
                    dataSocket.Send(buffManaged); //Out to transport
                }
			}
		}

        /// <summary>
        /// Routes a command to the SCPI command parser/executor inside the spectrum analyzer.
        /// This parser is based on a string command.
        /// </summary>
        /// <param name="command">SCPI command string</param>
        public override void ToScpi(string command)
        {
            lock (this)
            {
                command += "\n";
                TextFileLog.LogState("To Scpi " + command.Trim(), DateTime.Now);
                byte[] tmpManaged = ascii.GetBytes(command);
                if (scpiSocket != null)
                {
                    scpiSocket.Send(tmpManaged);
                }
                QueryScpi("*OPC?");
            }
        }

        /// <summary>
        /// Routes a command array to the SCPI parser/executor inside the analyzer.
        /// This version inputs a byte array that represents the SCPI command. 
        /// </summary>
        /// <param name="command">Array of bytes containing the command</param>
        public override void ToScpi(byte[] command)
        {
            lock ( this )
            {
                TextFileLog.LogState("To Scpi " + Parser.ConvertByteArray(command), DateTime.Now);
                if(scpiSocket != null)
                {
                    scpiSocket.Send(command);
                }
                QueryScpi("*OPC?");
			}
        }

        /// <summary>
        /// Used for queries begininning with a "?".
        /// Transfers the ?-style command to the SCPI parser/executor
        /// inside the analyzer.
        /// </summary>
        /// <param name="query">?-style scpi command</param>
        /// <returns>
        /// String response, or an empty string when the query fails.
        /// </returns>
        public override string QueryScpi(string query)
        {
            lock ( this )
            {
                query += "\n";
                string inMessage = "";
                TextFileLog.LogState("Query Scpi " + query.Trim(), DateTime.Now);
                try
                {
                    Byte[] tmpManaged = ascii.GetBytes(query);
                    if (scpiSocket != null)
                    {
                        scpiSocket.Send(tmpManaged);
                        Byte[] scpiBuff = new Byte[inBuff.Length];
                        var nInputBytes = scpiSocket.Receive(scpiBuff);
                        inMessage = ascii.GetString(scpiBuff, 0, nInputBytes);
                    }
                    TextFileLog.LogState("Scpi response " + inMessage.Trim(), DateTime.Now);
                }
                catch
                {
                    return "";
                }
                return inMessage.Trim();
            }
        }



        #endregion
    }
}
