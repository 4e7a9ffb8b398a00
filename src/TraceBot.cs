/*
 * Trace listener that writes messages to FMUpdater.log, a relative name resolved against the
 * current directory. The constructor deletes any existing file. The first Write or WriteLine
 * lazily opens a TextWriterTraceListener on MessageFileName and flushes after each message.
 * Messages are prefixed with IndentSize times IndentLevel spaces, and Switcher.FMLog holds the
 * instance the program writes to.
 */
using System;
using System.Diagnostics;
using System.IO;  // fileinfo

using System.Globalization;

namespace FMUpdater
{
    /// <summary>
    /// Specialized listener - forwards to a log file.
    /// </summary>
    internal class TraceBot : TraceListener
    {
        #region Private Data
        private TextWriterTraceListener m_MessageFile;
        private bool m_TraceToFile = true;
        private bool m_TraceToWindow;
        private string m_MessageFileName;
        #endregion

        #region Public Methods
        internal TraceBot()
        {
            MessageFileName = "FMUpdater.log";    // may not work if log file has to go to a non local directory.

            try
            {
                // Any failure while deleting is swallowed, so construction never throws from this
                // step.
                if (File.Exists(MessageFileName))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(MessageFileName);
                    fi.Delete();
                }
            }
            catch
            {  // I couldn't get any message but I couldn't really log it anywhere.
            }
        }


        internal bool TraceToWindow
        {
            get { return m_TraceToWindow; }
            set
            {
                m_TraceToWindow = value;
            }
        }


        internal string MessageFileName
        {
            get { return m_MessageFileName; }
            set { m_MessageFileName = value;}
        }

        /// <summary>
        /// Turning file tracing off drops the writer, and turning it back on makes the next message
        /// open a new listener; setting the current value returns early.
        /// </summary>
        internal bool TraceToFile
        {
            get { return m_TraceToFile; }
            set
            {
                // If we want to update, we need to close any existing file.
                if (m_TraceToFile == value)
                    return;

                m_TraceToFile = value;
                if (!m_TraceToFile)
                    m_MessageFile = null;
            }
        }

        public override void Write(string msg)
        {
            msg = _IndentMessage(msg);

            if (TraceToFile)
            {
                // Opened lazily, so a MessageFileName set before the first message takes effect;
                // after that, the open listener keeps its file.
                if (m_MessageFile == null)
                {
                    m_MessageFile = new TextWriterTraceListener(MessageFileName);
                }
                m_MessageFile.Write(msg);
                // Flushing each message keeps the file current even if the process ends without
                // closing the listener.
                m_MessageFile.Flush();
            }
        }

        public override void WriteLine(string msg)
        {

            msg = _IndentMessage(msg);
            msg = _IndentMessage(msg);

            if (TraceToFile)
            {
                if (m_MessageFile == null)
                {
                    m_MessageFile = new TextWriterTraceListener(MessageFileName);
                }
                m_MessageFile.WriteLine(msg);
                m_MessageFile.Flush();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// With IndentSize 4 and IndentLevel 2 the message gets 8 leading spaces; if either is
        /// zero, the message is returned unchanged.
        /// </summary>
        private string _IndentMessage(string msg)
        {
            if (IndentSize == 0 || IndentLevel == 0)
                return msg;
            return string.Format(CultureInfo.CurrentCulture,
                 "{0}{1}", new string(' ', IndentSize*IndentLevel), msg);
        }

        /// <summary>
        /// Tries MessageLogFile_0.txt, MessageLogFile_1.txt and so on in the temp folder, returning
        /// the first name for which no file exists.
        /// </summary>
        static private string UniqueTempFilename
        {
            get
            {
                string tempFilename = String.Empty;
                int fileNameSerialNumber = 0;
                do
                {
                    string temp = System.IO.Path.GetTempPath();
                    tempFilename = String.Format(CultureInfo.InvariantCulture, @"{0}\MessageLogFile_{1}.txt", temp, fileNameSerialNumber++);
                } while (File.Exists(tempFilename));

                return tempFilename;
            }
        }
        #endregion
    }
}
