/*
 * Wraps one Windows LoggingChannel in a shared instance that is created on first use of Instance.
 * Event and value-pair calls go straight to the channel. The message overloads and WriteException
 * first build a bracketed prefix from ModuleName and the calling member's name. Dispose closes the
 * channel and clears the shared instance, so the next read of Instance builds a fresh logger with
 * a new channel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Windows.Foundation.Diagnostics;

namespace LogManagerNameSpace
{
    /// <summary>
    /// This class forwards to one Windows LoggingChannel named "QuavilorSystemAgent_Channel". The
    /// message overloads and WriteException put module and caller tags in front of the text.
    /// </summary>
    public class ETWLogger
    {
        private const string Prefix = "QuavilorSystemAgent";
        /// <summary>
        /// This name is the provider name that trace sessions must enable to receive these entries.
        /// </summary>
        public const string DEFAULT_CHANNEL_NAME = Prefix + "_Channel";

        private LoggingChannel channel;
        /// <summary>
        /// Set by the first read of Instance and reset to null by Dispose.
        /// </summary>
        private static ETWLogger _instance = null;

        /// <summary>
        /// Shared by every caller of Instance. When non-empty it becomes the first bracketed tag of
        /// each message; null or empty leaves that tag out.
        /// </summary>
        public string ModuleName { set; get; }

        public static ETWLogger Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ETWLogger();
                }
                return _instance;
            }
        }


        private ETWLogger()
        {
            // No channel options are passed, so the channel is created with its default settings.
            this.channel = new LoggingChannel(DEFAULT_CHANNEL_NAME, null);

            // The subscribed handler has an empty body, so changes in whether the channel is
            // enabled have no effect here.
            this.channel.LoggingEnabled += Channel_LoggingEnabled;
        }

        // Logging Channel의 Enable 상태가 변경되었을때 호출되는 이벤트
        private void Channel_LoggingEnabled(ILoggingChannel sender, object args)
        {
        }


        // Event 로깅 메서드
        // [이벤트명, 필드]
        public void LogEvent(string eventName)
        {
            //Event 로깅
            this.channel.LogEvent(eventName);
        }


        public void LogEvent(string eventName, LoggingFields fields)
        {
            this.channel.LogEvent(eventName, fields);
        }


        public void LogEvent(string eventName, LoggingFields fields, LoggingLevel level)
        {
            //Event 로깅
            this.channel.LogEvent(eventName, fields, level);
        }

        public void LogEvent(string eventName, LoggingFields fields, LoggingLevel level, LoggingOptions options)
        {
            //Event 로깅
            this.channel.LogEvent(eventName, fields, level, options);
        }

        // Message 로깅 메서드
        public void LogMessage(string eventString, [CallerMemberName] string memberName = "")
        {
            // Example: with ModuleName "Net", a call from method Connect with text "up" logs
            // "[Net][Connect]up".
            string message = "";

            if (!String.IsNullOrEmpty(this.ModuleName))
            {
                message += "[" + this.ModuleName + "]";
            }

            // The compiler fills memberName with the caller's name; a caller that passes an empty
            // string explicitly drops this tag.
            if (!String.IsNullOrEmpty(memberName))
            {
                message += "[" + memberName + "]";
            }

            message += eventString;


            //Message 로깅
            this.channel.LogMessage(message);
        }


        /// <summary>
        /// Builds the same prefix as the overload above, then logs the text at the given level.
        /// </summary>
        public void LogMessage(string eventString, LoggingLevel level, [CallerMemberName] string memberName = "")
        {
            string message = "";

            if (!String.IsNullOrEmpty(this.ModuleName))
            {
                message += "[" + this.ModuleName + "]";
            }

            if (!String.IsNullOrEmpty(memberName))
            {
                message += "[" + memberName + "]";
            }

            message += eventString;

            //Message 로깅
            this.channel.LogMessage(message, level);
        }

        // Value Pair 로깅 메서드
        public void LogValuePair(string value1, int value2)
        {
            this.channel.LogValuePair(value1, value2);
        }

        public void LogValuePair(string value1, int value2, LoggingLevel level)
        {
            this.channel.LogValuePair(value1, value2, level);
        }

        /// <summary>
        /// Passing a null ex throws at the StackTrace read, after the header line has already been
        /// logged.
        /// </summary>
        public void WriteException(Exception ex, [CallerMemberName] string memberName = "")
        {
            string message = "";

            if (!String.IsNullOrEmpty(this.ModuleName))
            {
                message += "[" + this.ModuleName + "]";
            }

            if (!String.IsNullOrEmpty(memberName))
            {
                message += "[" + memberName + "]";
            }

            message += "Exception is catched!!!!";


            // Only this header line is logged at Critical level; the separator, stack and
            // exception lines that follow are logged without an explicit level.
            this.channel.LogMessage(message, LoggingLevel.Critical);

            this.channel.LogMessage("-----------------------Exception Call Stack ----------------------");
            this.channel.LogMessage(ex.StackTrace);

            this.channel.LogMessage("-----------------------Exception Object ----------------------");
            // Logs every exception in the inner chain. Exception.ToString already includes the
            // text of inner exceptions, so an exception with one inner produces two lines, and the
            // inner's text appears in both.
            while (ex != null)
            {
                this.channel.LogMessage(ex.ToString());
                ex = ex.InnerException;
            }
        }

        public void Dispose()
        {
            // The shared instance is dropped with its channel, so the next use of Instance opens a
            // new one.
            this.channel.Dispose();
            _instance = null;
        }
    }

}
