/*
 * Holds one log record: its type, text, time, thread and the source location of the call. Every
 * value is fixed when the record is built, and it is rendered as a single bracketed line for
 * output.
 */
using System.IO;

namespace Daldevel.Launcher.Logging
{
    public class LogEntry
    {
        public LogEntry(LogType logType, string message, System.DateTime dateTime, int threadID, bool isBackgroundThread, string sourceFilePath, int sourceLineNumber, string memberName)
        {
            LogType = logType;
            Message = message;
            DateTime = dateTime;
            ThreadID = threadID;
            SourceFilePath = sourceFilePath;
            SourceLineNumber = sourceLineNumber;
            MemberName = memberName;
            // Thread 1, the UI thread, is labelled "MainThread"; other threads are labelled by
            // whether they run in the background.
            ThreadName = (threadID == 1) ? "MainThread" : (isBackgroundThread) ? "Background Thread" : "Thread";
        }

        /// <summary>
        /// Leaves every property at its default, so the strings are null and the numbers zero.
        /// </summary>
        public LogEntry()
        {
        }
        
        public int Id { get; private set; }
        public LogType LogType { get; private set; }
        public string Message { get; private set; }
        public System.DateTime DateTime { get; private set; }
        public int ThreadID { get; private set; }
        public string ThreadName { get; private set; }
        public string SourceFilePath { get; private set; }
        public int SourceLineNumber { get; private set; }
        public string MemberName { get; private set; }

        public override string ToString()
        {
            string sourceFileName = Path.GetFileName(SourceFilePath);

            return string.Format("[{0}][{1}][{2}({3})][{4}:{5}({6})] {7}",
                LogType, DateTime, ThreadName, ThreadID, sourceFileName, SourceLineNumber, MemberName, Message);
        }
    }
}
