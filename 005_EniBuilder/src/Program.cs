/*
 * Runs a command-line build that turns a configuration file into a written ENI file. Main creates
 * a Program, which parses the arguments into ProgramSettings and initialises the EniBuilder
 * singleton with itself as the notification handler. It then loads the cache and the
 * configuration, generates the device and writes the ENI. HandleEniEngineNotification logs engine
 * messages by code range and counts the error-range ones in moErrors. Startup checks that count
 * after device generation and stops at the first step that fails.
 */
using System;
using EcEniEngine;
using EcResources;

namespace EniBuilder
{
    class Program : EcEniFile.IErrorHandler
    {
        /// <summary>
        /// Count of error-range notifications. It is zeroed right before device generation, so only
        /// errors raised from then on decide whether the run continues.
        /// </summary>
        uint moErrors;
        #region Startup

        /// <summary>
        /// With no arguments the defaults stay, including "config.xml". The first argument is the
        /// config file and later ones are matched by exact name or prefix; unrecognised ones are
        /// ignored. A later argument equal to the first is skipped too. "/INDENTXMLFILES" sets a
        /// global engine default rather than a settings field. The method always returns true.
        /// </summary>
        private bool ParseCmdLine(ProgramSettings settings, string[] args)
        {
            if (args.Length == 0)
            {
                return true;
            }

            //first arg is "configPath/configName.xml"
            settings.ConfigFileName = args[0];

            if (args.Length > 1)
            {
                //additional args "/APPDATA=.../AppData" & "/INDENTXMLFILES"
                foreach (var arg in args)
                {
                    //skip ConfigFileName
                    if (arg == args[0])
                        continue;

                    //ApplicationData directory
                    if (arg.StartsWith("/APPDATA="))
                        settings.AppDataDirectory = arg.Substring("/APPDATA=".Length);

                    //NewLine for Elements
                    if (arg.Equals("/INDENTXMLFILES"))
                        EcEniEngineDefaults.IndentXmlFiles = true;

                    //NoEbiSchema
                    if (arg.Equals("/NOEBISCHEMA"))
                        settings.NoEbiSchema = true;

                    //IgnoreRevision
                    if (arg.Equals("/IGNOREREVISION"))
                        settings.IgnoreRevision = true;

                    //LogLevel
                    if (arg.StartsWith("/LOGLEVEL="))
                        settings.LogLevel = arg.Substring("/LOGLEVEL=".Length);

                    //Layout of the Process Image
                    if (arg.StartsWith("/PROCESSIMAGELAYOUT="))
                        settings.ProcessImageLayout = uint.Parse(arg.Substring("/PROCESSIMAGELAYOUT=".Length));
                }
            }

            return true;
        }

        private bool Startup(string[] args)
        {
            Console.WriteLine(EniBuilder.CmdLineVersionInfo);

            #region Parse arguments

            //create settings with default values
            var settings = new ProgramSettings();

            //parse cmdLine
            if( !ParseCmdLine(settings, args) )
                return false;

            #endregion

            #region Init

            // Passing this registers the instance as the handler, so notifications from the calls
            // that follow arrive in HandleEniEngineNotification.
            EniBuilder.Instance.Init(settings.AppDataDirectory, this);

            //LogLevel
            if (!string.IsNullOrEmpty(settings.LogLevel))
                EniBuilder.Instance.SetLogLevel(settings.LogLevel);

            //load cache
            EniBuilder.Instance.LoadEsiCache();

            #endregion

            #region load Config (EBC file)

            EcEniBuilderConfig config = new EcEniBuilderConfig();

            if (!config.LoadConfiguration(settings.ConfigFileName, settings.NoEbiSchema))
                return false;

            #endregion

            #region EniDevice

            //we want to catch all errors
            moErrors = 0;

            //generate EniDevice
            var eniDevice = EniBuilder.Instance.GenerateEniDevice(config, settings.IgnoreRevision);

            // A null device or even one counted error ends the run before any ENI file is written.
            if (eniDevice == null || moErrors > 0)
                return false;

            //E/A layout
            if (settings.ProcessImageLayout != null)
            {
                // The parsed number is cast straight to the enum without a range check, so
                // "/PROCESSIMAGELAYOUT=2" becomes the enum member whose value is 2.
                eniDevice.SettingsData.ProcessImageLayout =
                    (EcEniDevice.SettingsProcessImageLayout)settings.ProcessImageLayout.Value;
                eniDevice.SettingsUpdate(eniDevice.SettingsData, false);
            }

            #endregion

            #region generate and write ENI/XML file

            // The overall result of Startup is whether writing the ENI file to the configured name
            // succeeded.
            return eniDevice.GenerateEni(config.EniFileName);

            #endregion
        }

        /// <summary>
        /// EniBuilder Error Callback function
        /// </summary>
        ///<remarks>
        ///"EcEniEngineCode" starts with the eniError-enums: 0, 200, 300 and 400
        ///=> "code < 200" prevents a failed "ERRORCODECAST" in the next if-condition 
        ///</remarks>
        /// <param name="code"> error or warning code </param>
        /// <param name="args"> optional format arguments </param>
        public void HandleEniEngineNotification(EcEniEngineCode code, params object[] args)
        {
            //prevent bad castings
            if (code != EcEniEngineCode.ENIENGINE_OK && (int)code < 200)
            {
                // Any non-OK code below 200, negative values included, is dropped without logging.
                // This keeps the range tests below from ever seeing them.
                return;
            }

            //only Information
            else if (code == EcEniEngineCode.ENIENGINE_OK)
                EniBuilder.Instance.Logger.LogMsg(Logger.LogLevel.Verbose, "EniEngine: " + string.Format(EcEniEngineCodeHelper.GetName(code), args));

            //eniWarning
            else if ((int)code >= 200 && (int)code < 300)
                EniBuilder.Instance.Logger.LogMsg(Logger.LogLevel.Info, "EniEngine: " + string.Format(EcEniEngineCodeHelper.GetName(code), args));

            //eniSevereWarning
            else if((int)code >= 300 && (int)code < 400)
                EniBuilder.Instance.Logger.LogMsg(Logger.LogLevel.Warning, "EniEngine: " + string.Format(EcEniEngineCodeHelper.GetName(code), args));

            //eniError
            else
            {
                // Only codes of 400 and above reach this branch. For example, code 412 is logged
                // as Fatal and raises moErrors from 0 to 1, which makes Startup stop after
                // GenerateEniDevice.
                EniBuilder.Instance.Logger.LogMsg(Logger.LogLevel.Fatal, "EniEngine: " + string.Format(EcEniEngineCodeHelper.GetName(code), args));

                //count
                moErrors++;
            }
        }

        #endregion

        #region Main

        static void Main(string[] args)
        {
            Program prog = new Program();

            // A failed startup just ends Main early; nothing else runs after Startup in either
            // case.
            if (!prog.Startup(args))
            {
                return;
            }
        }

        #endregion
    }
}
