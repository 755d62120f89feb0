/*
 * Provides a minimal console logger behind a static LogManager: callers fetch one shared Logger,
 * and every level method except Error(Exception, object) funnels into Log. Log consults the
 * per-level enable flags through CanWrite and writes a timestamped line to standard output.
 * SetLogLevel rewrites those flags on the shared instance so that the chosen level and all more
 * severe ones stay on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrarariaSystems.Solclient.Messaging;
using System.Runtime;

namespace PubSubLog
{
    public class Logger
    {
        /// <summary>
        /// All four flags start true, so a new Logger prints Debug through Error until SetLogLevel
        /// or a caller changes these public fields, which are read on every call.
        /// </summary>
        public bool IsInfoEnabled = true;
        public bool IsDebugEnabled = true;
        public bool IsWarnEnabled = true;
        public bool IsErrorEnabled = true;

        public Logger()
        {
        }

        public void Trace(string format, params object[] args)
        {
            Log(LogLevel.Trace, format, args);
        }

        public void Debug(string format, params object[] args)
        {
            Log(LogLevel.Debug, format, args);
        }

        public void Info(string format, params object[] args)
        {
            Log(LogLevel.Info, format, args);
        }

        public void Warn(string format, params object[] args)
        {
            Log(LogLevel.Warn, format, args);
        }

        public void Warn(Exception ex, object s)
        {
            // The message is formatted here and passed with an empty argument array, so Log prints
            // it verbatim and braces inside the exception text are not parsed as format items.
            Log(LogLevel.Warn, string.Format("Exception: {0}, {1}", ex.Message, s), Array.Empty<object>());
        }

        public void WarnException(string s, Exception ex)
        {
            Log(LogLevel.Warn, s + " " + ex.Message, Array.Empty<object>());
        }

        public void Error(Exception e, object o)
        {
            // Unlike the other overloads, this writes straight to the console without a timestamp
            // or level prefix, gated only by IsErrorEnabled.
            if (IsErrorEnabled)
            {
                Console.WriteLine("Exception={0}, {1}", e.Message, o);
            }
        }

        public void Error(StringBuilder sb)
        {
            Log(LogLevel.Error, sb.ToString(), Array.Empty<object>());
        }

        public void Error(string format, params object[] args)
        {
            Log(LogLevel.Error, format, args);
        }

        public void Fatal(string format, params object[] args)
        {
            Log(LogLevel.Fatal, format, args);
        }

        public void Log(LogLevel ll, string format, params object[] args)
        {
            if (!CanWrite(ll))
            {
                return;
            }

            // Uses local time with four fractional-second digits.
            string time = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff");
            // With no arguments the format string is printed as is, so literal braces are
            // harmless; with arguments, string.Format applies, e.g. ("x={0}", 5) gives "x=5", and
            // a placeholder without a matching argument throws FormatException.
            string message = (args == null || args.Length == 0) ? format : string.Format(format, args);
            Console.WriteLine("{0} LogLevel={1} {2}", time, ll.ToString(), message);
        }

        /// <summary>
        /// Each level is enabled only by its own flag, and any level other than these four falls
        /// through to false.
        /// </summary>
        public bool CanWrite(LogLevel ll)
        {
            if ((ll == LogLevel.Debug) && IsDebugEnabled)
            {
                return true;
            }

            if ((ll == LogLevel.Info) && IsInfoEnabled)
            {
                return true;
            }

            if ((ll == LogLevel.Warn) && IsWarnEnabled)
            {
                return true;
            }

            if ((ll == LogLevel.Error) && IsErrorEnabled)
            {
                return true;
            }



            return false;
        }
    }

    public class LogManager
    {
        public static LoggingConfiguration Configuration = new LoggingConfiguration();
        /// <summary>
        /// One instance is shared by every caller, so SetLogLevel changes what all of them print.
        /// </summary>
        public static Logger instance = new Logger();

        public static Logger GetCurrentClassLogger()
        {
            return instance;
        }

        /// <summary>
        /// Each branch enables the given level and every more severe one; for example, Warn clears
        /// Debug and Info and keeps Warn and Error. Any other level leaves the flags as they were.
        /// </summary>
        public static void SetLogLevel(LogLevel level)
        {
            if (level == LogLevel.Debug)
            {
                instance.IsDebugEnabled = true;
                instance.IsInfoEnabled  = true;
                instance.IsWarnEnabled  = true;
                instance.IsErrorEnabled = true;
            }
            else if (level == LogLevel.Info)
            {
                instance.IsDebugEnabled = false;
                instance.IsInfoEnabled = true;
                instance.IsWarnEnabled = true;
                instance.IsErrorEnabled = true;
            }
            else if (level == LogLevel.Warn)
            {
                instance.IsDebugEnabled = false;
                instance.IsInfoEnabled = false;
                instance.IsWarnEnabled = true;
                instance.IsErrorEnabled = true;
            }
            else if (level == LogLevel.Error)
            {
                instance.IsDebugEnabled = false;
                instance.IsInfoEnabled = false;
                instance.IsWarnEnabled = false;
                instance.IsErrorEnabled = true;
            }
        }
    }

    public class LoggingConfiguration
    {
        public List<LoggingRule> LoggingRules = new List<LoggingRule>();

        public LoggingConfiguration()
        {

        }

        public void AddTarget(string s, ConsoleTarget ct)
        {

        }
    }

    public class ConsoleTarget
    {
        public string Layout = "";
        
        public ConsoleTarget()
        {
        }
    }

    public class LoggingRule
    {
        public LoggingRule(string s, LogLevel ll, ConsoleTarget ct)
        {
        }
    }
}
