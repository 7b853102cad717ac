using System;
using System.Configuration;
using System.IO;


namespace WeltaZo.Setup.Database
{
    /// <summary>
    /// Every setting is read on each access, and Append reads several of them on every call.
    /// </summary>
    class DbLogFileHelper
    {
        /// <summary>
        /// True if database logging is disabled, otherwise false.
        /// </summary>
        public static bool IsDisabled
        {
            get
            {
                string disabledString = ConfigurationManager.AppSettings["DisableDbLogMessages"];
                bool disabled;
                // Only "true" or "false", in any case, parse. Any other value leaves logging
                // enabled.
                if (!string.IsNullOrEmpty(disabledString) && bool.TryParse(disabledString, out disabled))
                {
                    return disabled;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the configured database log level.
        /// </summary>
        public static int LogLevel
        {
            get
            {
                string logLevelString = ConfigurationManager.AppSettings["DbLogLevel"];
                int logLevel;
                // At level 0 or below, exception text is folded into the single line. Above 0, a
                // separate block follows with the type, message, source and stack.
                if (!string.IsNullOrEmpty(logLevelString) && int.TryParse(logLevelString, out logLevel))
                {
                    return logLevel;
                }

                return 0;
            }
        }

        /// <summary>
        /// True if database operations should continue, of database logging fails, otherwise false.
        /// </summary>
        public static bool IgnoreDbLogError
        {
            get
            {
                string ignoreString = ConfigurationManager.AppSettings["IgnoreDbLogError"];
                bool ignore;
                if (!string.IsNullOrEmpty(ignoreString) && bool.TryParse(ignoreString, out ignore))
                {
                    return ignore;
                }

                // Defaults to true, so logging failures are swallowed unless the setting is
                // explicitly "false".
                return true;
            }
        }

        /// <summary>
        /// Gets the log file info
        /// </summary>
        public static FileInfo LogFile
        {
            get
            {
                // Resolves to Log\db.log under the application base directory.
                return new FileInfo(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"), "db.log"));
            }
        }

        /// <summary>
        /// Appends the given message to the database log file, without exception details.
        /// </summary>
        /// <param name="script">Script that was executed</param>
        /// <param name="message">The message to append to the Log.</param>
        public static void Append(string script, string message)
        {
            Append(DateTime.Now, script, message, null);
        }

        /// <summary>
        /// Appends the given message to the database log file, with exception details.
        /// </summary>
        /// <param name="script">Script that was executed</param>
        /// <param name="message">The message to append to the Log.</param>
        /// <param name="ex">An exception with additional information to be appended.</param>
        public static void Append(string script, string message, Exception ex)
        {
            Append(DateTime.Now, script, message, ex);
        }

        /// <summary>
        /// Appends the given message to the database log file, without exception details.
        /// </summary>
        /// <param name="script">Script that was executed</param>
        /// <param name="message">The message to append to the Log.</param>
        /// <param name="occurred">Time the message occured.</param>
        public static void Append(DateTime occurred, string script, string message)
        {
            Append(occurred, script, message, null);
        }

        /// <summary>
        /// Appends the given message to the database log file, with exception details.
        /// </summary>
        /// <param name="script">Script that was executed</param>
        /// <param name="message">The message to append to the Log.</param>
        /// <param name="occurred">Time the message occured.</param>
        /// <param name="exception">An exception with additional information to be appended.</param>
        public static void Append(DateTime occurred, string script, string message, Exception exception)
        {
            if (!IsDisabled)
            {
                try
                {
                    if (!LogFile.Directory.Exists)
                    {
                        Directory.CreateDirectory(LogFile.Directory.FullName);
                    }

                    // Opened in append mode for each message. ReadWrite sharing lets other
                    // processes read or write the file at the same time.
                    using (FileStream fs = new FileStream(LogFile.FullName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            // Each entry is local time as yyyyMMdd HH:mm:ss, then the script, then
                            // the message.
                            string data = string.Format("{0} {1} {2}", occurred.ToString("yyyyMMdd HH:mm:ss"), script, message);
                            if (exception != null && !string.IsNullOrEmpty(exception.Message) && LogLevel <= 0)
							{
								// Line breaks become spaces so each entry stays on one line.
								data += " " + exception.Message.Replace("\r", " ").Replace("\n", " "); 
							}

							sw.WriteLine(data);

                            if (exception != null && LogLevel > 0)
                            {
                                sw.WriteLine(string.Format("{0}{1}Message: {2}{1}Source: {3}{1}Stack:{4}",
                                                exception.GetType().Name,
                                                Environment.NewLine,
                                                exception.Message,
                                                exception.Source,
                                                exception.StackTrace));
                            }
                        }
                    }
                }
                catch
                {
                    // Rethrows the original exception with its stack intact.
                    if (!IgnoreDbLogError)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
