using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Keysight.Ccl.Api;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Fixed-width text log. Every entry is written as one 256-byte record (254 characters plus CR
    /// LF), so byte offsets map directly to line numbers. All file access is serialized on
    /// syncHandle.
    /// </summary>
    public static class TextFileLog
    {
        public static string filePath = @"c:\commandLog.txt";
        public static string tempFilePath = @"c:\commandLogTemp.txt";
        public const int lineLength = 256;
        /// <summary>
        /// Trim threshold in bytes: 10485760 / 256 = 40960 records, which matches maxNumLines.
        /// </summary>
        public const int maxFileSize = 10485760;
        public const int maxNumLines = 40960;
        /// <summary>
        /// When the size limit is passed, this many of the oldest records are dropped, that is 1000
        /// * 256 = 256000 bytes.
        /// </summary>
        public const int linesToTrim = 1000;

        //Tag each entry in the log file with one of these strings.
        public const string Command = "Command";
        public const string ParserIn = "Parser Input";
        public const string ParserOut = "Parser Output";
        public const string Error = "Cmd Error";
        public const string ParmError = "Param Error";
        public const string Comment = "Comment";
        public const string ScpiSend = "Scpi Send";
        public const string ScpiResponse = "Scpi Response";
        public const string CommandNotSupported = "Cmd not Supported";
        public const string State = "State";
        public const string Statusbyte = "StatusByte";

        /// <summary>
        /// Null means logging is off. Every Log method checks this before formatting a line, and
        /// WriteLine checks again under the lock.
        /// </summary>
        static FileStream outFile = null;  //handle to open outFile file stream

        //This log level value describes what should be saved in the log file. 
        //0 - nothing, 1 - command errors, 2 - parameter errors, 3 - command errors & parameter errors
        //4 - comments, 8 - commands, 16 - Remote Server Input & Output, 32 - scpi, 64 - State
        //128 - status
        static int m_logLevel = 3;

        const int MAXLINESIZE = 256;

        /// <summary>
        /// Each log entry is three fields joined by '|': "HH:mm:ss:fff|Tag|message". AppendLine
        /// relies on this format when it reads the log back.
        /// </summary>
        private static byte[] buff = new byte[MAXLINESIZE];//buffer used for reading and writing
        //Used to lock the outFile file stream
        public static object syncHandle = new object();

        //event handler for clearing the errors displayed on the file logging page
        public static event EventHandler ClearErrors;
        public static event EventHandler PageDown;
        public static event EventHandler PageUp;
        public static event EventHandler Refresh;
        /// <summary>
        /// Opens a log file for writing
        /// </summary>
        /// <param name="createNew">
        /// true - file always created from scratch and any OLD data is erased
        /// false - data written at the end of file and if does not exist file will be created
        /// </param>
        /// I/O exceptions are reported as an instrument exception
        /// 
        public static void Open(bool createNew)
        {
            // Any failure to open leaves outFile null, so later Log calls return false instead of
            // throwing.
            try
            {
                lock (syncHandle)
                {
                    //if createNew = false, then write to the end of the file - DisplayFileLogging depends
                    //on this on app startup
                    if (createNew)
                        outFile = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    else
                    {
                        outFile = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                        outFile.Seek(0, SeekOrigin.End);
                    }
                }
            }
            catch (Exception e)
            {
                //Release whatever system resources you can.
                outFile = null;
                Keysight.Ccl.Api.InstrumentException exception = new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.FileOpenErr, e);
                throw exception;
            }
        }

        #region LogMethods

        /// <summary>
        /// Every Log method returns true only when the entry passed the file and log-level checks.
        /// It still returns true if the write itself then fails, because WriteLine swallows I/O
        /// errors.
        /// </summary>
        public static bool LogCommand(string command, DateTime timeStamp)
        {
            if (outFile != null && (m_logLevel & 8) > 0)
            {
                // The timestamp has no date part, so entries from different days sort only by
                // their position in the file.
                WriteLine(timeStamp.ToString("HH:mm:ss:fff") + "|" + Command + "|" + command);
                
                return true;
            }

            return false;
        }

        public static bool LogInput(string input, DateTime timeStamp)
        {
            if (outFile != null && (m_logLevel & 16) > 0)
            {
                WriteLine(timeStamp.ToString("HH:mm:ss:fff") + "|" + ParserIn + "|" + input);

                return true;
            }

            return false;
        }

        public static bool LogOutput(string output, DateTime timeStamp)
        {
            if (outFile != null && (m_logLevel & 16) > 0)
            {
                WriteLine(timeStamp.ToString("HH:mm:ss:fff") + "|" + ParserOut + "|" + output);
                
                return true;
            }

            return false;
        }

        public static bool LogCommandError(string error, DateTime timeStamp)
        {
            if (outFile != null && (m_logLevel & 1) > 0)
            {
                WriteLine(timeStamp.ToString("HH:mm:ss:fff") + "|" + Error + "|" + error);

                return true;
            }

            return false;
        }

        public static bool LogParameterError(string error, DateTime timeStamp)
        {
            if (outFile != null && (m_logLevel & 2) > 0)
            {
                WriteLine(timeStamp.ToString("HH:mm:ss:fff") + "|" + ParmError + "|" + error);
                
                return true;
            }

            return false;
        }

        public static bool LogComment(string cmt)
        {
            if (outFile != null && (m_logLevel & 4) > 0)
            {
                WriteLine(DateTime.Now.ToString("HH:mm:ss:fff") + "|" + Comment + "|" + cmt);
                
                return true;
            }

            return false;
        }
        
        public static bool LogScpi(string scpi, bool output, DateTime stamp)
        {
            string command;

            // The prefix is chosen before the level check, so a disabled level still pays for this
            // string work.
            if(output)
                command = ScpiSend + "|";
            else
                command = ScpiResponse + "|";
            
            if (outFile != null && (m_logLevel & 32) > 0)
            {
                WriteLine(stamp.ToString("HH:mm:ss:fff") + "|" + command + scpi);
                return true;
            }

            return false;
        }
        public static bool LogState(string state, DateTime stamp)
        {
            if (outFile != null && (m_logLevel & 64) > 0)
            {
                WriteLine(stamp.ToString("HH:mm:ss:fff") + "|" + State + "|" + state);
                return true;
            }
            return false;
        }
        
        public static bool LogStatusByte(string info, DateTime stamp)
        {
            if (outFile != null && (m_logLevel & 128) > 0)
            {
                WriteLine(stamp.ToString("HH:mm:ss:fff") + "|" + Statusbyte + "|" + info);
                return true;
            }
            return false;
        }
        public static bool LogCommandNotSupported(string command, DateTime stamp)
        {
            // Unsupported commands share bit 1 with command errors, so they have no level bit of
            // their own.
            if (outFile != null && (m_logLevel & 1) > 0)
            {
                WriteLine(stamp.ToString("HH:mm:ss:fff") + "|" + CommandNotSupported + "|" + command);
                return true;
            }
            return false;
        }
        #endregion

        //Write one line to the outFile file - forces each line to be no longer than 256 characters
        //and then appends a CR and LF to the line - also checks the size of the log outFile and
        //trims it if it is too large
        private static void WriteLine(string text)
        {
            lock (syncHandle)
            {
                if (outFile == null)
                    return;

                // Lines are padded or cut to exactly 254 characters. With CR LF that gives 256
                // bytes, which is what Write sends. A longer message loses its tail.
                if (text.Length < (MAXLINESIZE - 2))
                {
                    text = text.PadRight(MAXLINESIZE - 2);
                }
                else if (text.Length > (MAXLINESIZE - 2))
                {
                    text = text.Substring(0, MAXLINESIZE - 2);
                }
                
                try
                {
                    text += "\r\n";
                    // ASCII encoding maps every non-ASCII character to '?', which keeps one byte
                    // per character and holds the 256-byte record length.
                    outFile.Write(Encoding.ASCII.GetBytes(text), 0, lineLength);
                    outFile.Flush();

                    // The size check runs after every write while the lock is still held, so no
                    // other writer can append in the middle of a trim.
                    CheckFileSize();
                }
                catch (Exception)
                {
                    //assume out outFile file write did not work       
                }
            }
        }

        //Check to see if the size of the outFile is over the specified max
        //when it is, the first linesToTrim lines are trimmed from the outFile
        private static void CheckFileSize()
        {
            FileInfo fileInfo = new FileInfo(filePath);
            byte[] buff = new byte[lineLength];
            int iTrimSize;

            // The trim cuts the file down to its newest records: it skips the first linesToTrim
            // records, copies the rest to the temp file, then swaps the temp file into place.
            if (fileInfo.Length > maxFileSize)
            {
                try
                {
                    iTrimSize = linesToTrim * lineLength;

                    // The stream is flushed and closed first so the length and content read back
                    // below include the record just written.
                    outFile.Flush();
                    outFile.Close();

                    //open the original outFile in read sharing mode and a new outFile in write mode
                    //move file pointer to location in old outFile to trim
                    outFile = new FileStream(filePath, FileMode.OpenOrCreate,
                        FileAccess.Read, FileShare.Read);
                    outFile.Seek(iTrimSize, SeekOrigin.Begin);

                    FileStream fileOutput = new FileStream(tempFilePath, FileMode.Create,
                                            FileAccess.Write, FileShare.Read);
                    // Only whole 256-byte records are copied. A partial record at the end is
                    // dropped.
                    while (outFile.Position <= (outFile.Length - lineLength))
                    {
                        outFile.Read(buff, 0, lineLength);
                        Encoding.ASCII.GetString(buff, 0, lineLength);
                        fileOutput.Write(buff, 0, lineLength);
                        fileOutput.Flush();
                    }

                    outFile.Close();      //close the original outFile
                    fileOutput.Close();

                    File.Delete(filePath); //delete the original outFile
                    // The temp file no longer exists after the Move, so this Delete has nothing to
                    // remove.
                    File.Move(tempFilePath, filePath); //rename the trimmed outFile
                    File.Delete(tempFilePath);

                    //open the new outFile in share mode in case the server is still running
                    //move to end so new commands can be appended to it
                    outFile = new FileStream(filePath, FileMode.OpenOrCreate,
                        FileAccess.ReadWrite, FileShare.Read);
                    // Writing resumes at the end of the trimmed file, after the newest surviving
                    // record.
                    outFile.Seek(0, SeekOrigin.End);

                }//end try - check file size of log outFile
                catch (Exception)
                {
                    // Any failure while trimming turns logging off until Open is called again.
                    outFile = null;
                }
            }
        }

        public static List<Tuple<string, string, string>> RefreshWpf()
        {
            List<Tuple<string, string, string>> lt = new List<Tuple<string, string, string>>();
            // Passing int.MaxValue as startLine loads the whole file; the parameter does not limit
            // the read.
            RefreshWpf(lt, int.MaxValue);
            return lt;
            
        }

        private static void RefreshWpf(List<Tuple<string, string, string>> lt, int startLine)
        {
            FileStream fileInput = null;
            StreamReader fileInput2 = null;
            lock (syncHandle)
            {
                try
                {
                    // FileShare.ReadWrite is needed because the writer keeps the file open for
                    // ReadWrite. A stricter share mode would fail to open.
                    fileInput = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    fileInput2 = new StreamReader(fileInput);
                }
                catch
                {
                    AppendLine(lt, "", "", "Error Opening File");
                    return;
                }

                try
                {
                    string line = null;
                    // ReadLine splits on CR LF, so each 256-byte record becomes one line with its
                    // padding spaces still present.
                    while ((line = fileInput2.ReadLine()) != null)
                    {
                        AppendLine(lt, line);
                    }

                }
                catch
                {
                    AppendLine(lt, "", "", "Error Loading File");
                }
                finally
                {
                    fileInput2.Close();
                    fileInput2.Dispose();
                    fileInput.Close();
                    fileInput.Dispose();

                }

            }


        }

        private static void AppendLine(List<Tuple<string, string, string>> lt, string line)
        {
            if (String.IsNullOrWhiteSpace(line))
            {
                return;
            }

            // Lines without two '|' separators, or with nothing after the first one, are skipped.
            // Only the first two '|' split fields, so a '|' inside the message stays part of the
            // message.
            int firstDelimiterIndex = line.IndexOf(@"|");

            if(firstDelimiterIndex < 0)
            {
                return;
            }

            string timeStamp = line.Substring(0, firstDelimiterIndex);
            line = line.Substring(firstDelimiterIndex + 1);

            if (String.IsNullOrWhiteSpace(line))
            {
                return;
            }


            int secondDelimiterIndex = line.IndexOf(@"|");
            if (secondDelimiterIndex < 0)
            {
                return;
            }

            string LogType = line.Substring(0, secondDelimiterIndex);
            line = line.Substring(secondDelimiterIndex + 1);

            string logMsg = "";
            if (String.IsNullOrWhiteSpace(line))
            {
                logMsg = "";
            }
            else
            {
                logMsg = line;
            }

            AppendLine(lt, timeStamp, LogType, logMsg);
        }

        private static void AppendLine(List<Tuple<string, string, string>> lt, string timeStamp, string LogType, string logMsg)
        {
            if(lt == null)
            {
                return;
            }

            if(string.IsNullOrWhiteSpace(timeStamp))
            {
                timeStamp = "";
            }

            if (string.IsNullOrWhiteSpace(LogType))
            {
                LogType = "";
            }

            if(String.IsNullOrWhiteSpace(logMsg))
            {
                logMsg = "";
            }
            
            // A record whose three fields are all blank is not added.
            if(timeStamp=="" && LogType == "" && logMsg == "")
            {
                return;
            }

            lt.Add(new Tuple<string, string, string>(timeStamp, LogType, logMsg));
        }

        public static void ClearLog()
        {
            lock (syncHandle)
            {
                try
                {
                    if (outFile != null)
                    {
                        outFile.Close();
                        // Deleting and reopening gives an empty log, while a reader holding
                        // FileShare.ReadWrite can still open the file.
                        File.Delete(filePath);  //delete the original outFile

                        //open the new outFile in share mode in case the server is still running
                        outFile = new FileStream(filePath, FileMode.OpenOrCreate,
                            FileAccess.ReadWrite, FileShare.Read);
                    }
                }
                catch (Exception)
                {
                    outFile = null;
                }
            }
        }

        //close the log file when the server is closing
        public static void CloseLogger()
        {
            lock (syncHandle)
            {
                if (outFile != null)
                {
                    try
                    {
                        outFile.Flush();
                        outFile.Close();
                    }
                    finally
                    {
                        // outFile is cleared even if Flush or Close throws, so a failed close
                        // still leaves logging off.
                        outFile = null;
                    }
                }
            }
        }

        //Set and Get methods for the log level (controls what gets logged)
        public static int LogDetail
        {
            get { return m_logLevel; }
            set { m_logLevel = value; }
        }

        public static void RaiseClearErrors(object sender)
        {
            if (ClearErrors != null)
                ClearErrors(sender, EventArgs.Empty);
        }

        public static void RaisePageDown(object sender)
        {
            if(PageDown != null)
            {
                PageDown(sender, EventArgs.Empty);
            }
        }

        public static void RaisePageUp(object sender)
        {
            if (PageUp != null)
            {
                PageUp(sender, EventArgs.Empty);
            }
        }

        public static void RaiseRefresh(object sender)
        {
            if (Refresh != null)
            {
                Refresh(sender, EventArgs.Empty);
            }
        }
    }
}
