/*
 * Attaches an in-memory log4net appender to the root logger, then on a timer drains it and raises
 * LogMessage for each event at or above LogLevel. Events reach subscribers in batches up to one
 * interval late. System.Timers.Timer fires on a thread-pool thread, so handlers run off the UI
 * thread.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using System;
namespace WorkBook.Log4net
{
    public class LogEventRaiser
    {
        log4net.ILog log = log4net.LogManager.GetLogger(typeof(LogEventRaiser));
        System.Timers.Timer logTimer = new System.Timers.Timer();
        MemoryAppender appender = new MemoryAppender();
        public delegate void LogMessageDelegate(object sender, LogEventArgs e);
        public event LogMessageDelegate LogMessage;

        public Level LogLevel { get; set; }
        public int Interval { get; set; }

        public LogEventRaiser()
        {
            Interval = 1000;
            LogLevel = Level.Info;

            Hierarchy hierarchy = log4net.LogManager.GetRepository() as Hierarchy;
            hierarchy.Root.AddAppender(appender);
            hierarchy.Configured = true;
            appender.ActivateOptions();

            // Interval is read only here, so changing it after construction leaves the tick period
            // unchanged.
            logTimer.Interval = Interval;
            logTimer.Elapsed += new System.Timers.ElapsedEventHandler(logTimer_Elapsed);
            logTimer.Start();
        }

        void logTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // PopAllEvents takes and clears the buffer in one step, so an event logged meanwhile
            // waits for the next tick.
            foreach (var item in appender.PopAllEvents())
            {
                // Compares log4net level numbers, so Debug (30000) is below Info (40000) and is
                // dropped. Dropped events are already gone from the buffer.
                if (item.Level.Value >= LogLevel.Value)
                    OnLogMessage(item);
            }
        }

        protected virtual void OnLogMessage(LoggingEvent logEvent)
        {
            if (LogMessage != null)
                LogMessage(this, new LogEventArgs
                {
                    Message = logEvent.RenderedMessage,
                    TimeStamp = logEvent.TimeStamp,
                    RawEvent = logEvent
                });
        }
    }

    public class LogEventArgs : EventArgs
    {
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }
        public LoggingEvent RawEvent { get; set; }
    }
}
