/*
 * Sets up NLog once per process from an inline XML configuration and hands out named loggers bound
 * to it. The static constructor creates the single instance and loads the configuration before any
 * caller can reach Instance. With a debugger attached, Debug and above is logged; otherwise only
 * Info and above. Both setups write to the console and to one file per logger name under ./logs,
 * behind an asynchronous wrapper that blocks callers when its queue is full, and Flush pushes out
 * what is still queued.
 */
using System.Diagnostics;
using System.Xml;
using System.IO;


namespace Jupiter.BaseLib {
    using NLog;
    using NLog.Config;

    public class LoggerManager {
        /// <summary>Instance.</summary>
        public static LoggerManager Instance { get; }

        /// <summary>Initializes the <see cref="LoggerManager"/> class.</summary>
        static LoggerManager( )
        {
            // Instance is assigned first so that the configuration is loaded exactly once, inside
            // the type initializer, before any GetLogger call can run.
            Instance = new LoggerManager( );
            Instance.LoadConfig( );
        }

        /// <summary>
        /// A private constructor keeps Instance as the only object of this class.
        /// </summary>
        private LoggerManager( ) {
        }

        public void Flush( ) {
            // The targets are wrapped asynchronously, so messages can still be queued; call this
            // before the process exits to get them written.
            LogManager.Flush( );

        }

        private void LoadConfig( ) {
            string loggerConfigString = "";
            // The choice is made once at type initialization, so attaching a debugger later does
            // not lower the level to Debug.
            if (Debugger.IsAttached) {
                loggerConfigString =
                @"<nlog>
                   <targets>
                     <default-wrapper type='AsyncWrapper' overflowAction='Block' />
                        <target name='console' type='Console' layout='${longdate}|${level: uppercase = true}|${message} ${exception:format=tostring}' />
                        <target name='file' type='File' layout='${longdate}|${level: uppercase = true}|${message} ${exception:format=tostring}' 
                            fileName='./logs/${logger}.txt'
                            maxArchiveFiles = '25'
                            archiveAboveSize = '200000000'
                            archiveEvery = 'Day'/>
                            </targets>
                            <rules>
                              <logger name='*' minlevel='Debug' writeTo='console,file' />
                            </rules>
                          </nlog>";
            }
            else {
                // In this setup Debug and Trace messages are dropped. ${logger} names the file, so
                // GetLogger("main") writes ./logs/main.txt, archived above 200000000 bytes or
                // daily with 25 archives kept.
                loggerConfigString =
                @"<nlog>
                   <targets  async='true'>
                     <default-wrapper type='AsyncWrapper' overflowAction='Block' />
                     <target name='console' type='Console' layout='${longdate}|${level: uppercase = true}|${message} ${exception:format=tostring}' />
					  <target name='file' type='File' layout='${longdate}|${level: uppercase = true}|${message} ${exception:format=tostring}' 
							fileName='./logs/${logger}.txt'
							maxArchiveFiles = '25'
							archiveAboveSize = '200000000'
							archiveEvery = 'Day'/>
				   </targets>
                   <rules>
                     <logger name='*' minlevel='Info' writeTo='console,file' />
                   </rules>
                 </nlog>";
            }
            // This replaces the whole NLog configuration for the process. The null argument is the
            // file name, since the XML comes from a string.
            LogManager.Configuration =
                new XmlLoggingConfiguration(XmlReader.Create(new StringReader(loggerConfigString)), null);
        }

        /// <summary>
        /// Loggers share the configuration loaded above; without a name they go to the "main"
        /// logger and file.
        /// </summary>
        public Logger GetLogger(string name = "main") {
            return LogManager.GetLogger(name);
        }
    } // end of class LoggerManager
} // end of namespace Jupiter.BaseLib
