using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using CommandLine; // from Code Project - simple-command-line-parser
using PIO9216DotNetInterface;
using EvdavioCommonDotNet;
using System.Reflection;

namespace ElviTor
{
    public class pioutil
    {
        /// <summary>
        /// Maps each setting to the long option name that the user types at the command line,
        /// such as "--frame-direction".
        /// </summary>
        private Dictionary<AllSettingsEnum, string> _settingToLongNameMap = null;

        /// <summary>
        /// There's one entry in this map per connected instrument that the CLI can control. The key is
        /// the instrument number and the value is the control object for that instrument.
        /// </summary>
        private Dictionary<int, object> _instrumentNumberToControlInterfaceMap = null;

        // This is the command collection for the PIO_9216. Since I know this, I can "cast" some IEvdavioInstrumentCommands
        // to this object type.
        //
        private PIO9216InstrumentCommandCollection _Pio9216InstrumentCmdCollection;

        // This is the PIO_9216 instrument command list. It gets referenced a lot, so make it a class member variable.
        //
        private List<PIO9216InstrumentCommandInfo> _PIO9216InstrumentCommandList = null;

        // This holds the instrument numbers of instruments specified by user on command line.
        // It is cleared for each new command line executed in case the user specifies different instrument numbers
        // from instruction to instruction
        //
        private List<int> _userSpecifiedInstrumentNumberList = null;

        // This holds the instrument control references from the different instrument DLLs.
        //
        private List<EvdavioInstrumentInfo> _connectedInstrumentList = null;

        // This flag is set when we print the ID information of the utility to the command line.
        //
        private bool _cliVersionInfoDisplayed = false;
        
        // This holds the CLI tool version number
        //
        private string CLIVersionString;

        // This holds the control interfaces of all connected PIO_9216 instruments.
        //
        private List<IPIO9216DotNetInterface> _Pio9216InstrumentList = new List<IPIO9216DotNetInterface>();
        
        static void Main(string[] args)
        {
            // Resolve referenced assemblies from the resources embedded in the executing assembly:
            // read the matching resource stream into a byte array and load the assembly from it.
            //
            AppDomain.CurrentDomain.AssemblyResolve += (sender, eventArgs) =>
            {
                string resourceName = "pioutil.Resources." + new AssemblyName(eventArgs.Name).Name + ".dll";
                using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    // GetManifestResourceStream returns null when no resource matches, so a name
                    // that is not embedded (including satellite resource requests) falls through.
                    if (stream == null)
                    {
                        return null;
                    }
                    Byte[] assemblyData = new Byte[stream.Length];
                    // A single Read is taken as filling the buffer; this relies on the manifest
                    // resource stream returning the whole length in one call.
                    stream.Read(assemblyData, 0, assemblyData.Length);

                    return Assembly.Load(assemblyData);
                }
            };

            // Here we are forcing the CultureInfo to invariant culture. This is because some cultures
            // will treat things differently. For example, the command line parser will check for "-?"
            // as a help request. In the French culture this would cause the CLI to freeze instead of
            // printing the help lines for the CLI.
            //
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // Now get our application object and begin.
            new pioutil(args);
        }

        /// <summary>
        /// Builds the setting to long name dictionary for all known instrument commands. The dictionary's
        /// key is the setting and it's associated value is a long name like "--frame-direction".
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        private Dictionary<AllSettingsEnum, string> buildSettingToLongNameMap(AllOptions options)
        {
            return new Dictionary<AllSettingsEnum, string>
                {
                    {AllSettingsEnum.SETTING_MASTER_DIRECTION,"--master-clk-direction"},
                    {AllSettingsEnum.SETTING_MASTER_FS_MULT,"--fs-multiplier"},
                    {AllSettingsEnum.SETTING_MASTER_FREQUENCY,"--master-frequency"},
                    {AllSettingsEnum.SETTING_FRAMEBIT_CONNECTOR_DIRECTION,"--frame-direction"},
                    {AllSettingsEnum.SETTING_FRAMEBIT_FS_FREQ,"--sampling-frequency"},
                    {AllSettingsEnum.SETTING_FRAMEBIT_FRAME_LENGTH,"--frame-length"},
                    {AllSettingsEnum.SETTING_FRAMEBIT_WORD_LENGTH,"--word-length"},
                    {AllSettingsEnum.SETTING_DATA_DIRECTION,"--data-direction"},
                    {AllSettingsEnum.SETTING_DATA_STEREOMONO,"--stereo-mono"},
                    {AllSettingsEnum.SETTING_DATA_JUSTIFICATION,"--data-justification"},
                    {AllSettingsEnum.SETTING_DATA_OFFSET,"--data-offset"},
                    {AllSettingsEnum.SETTING_DATA_REAR_PANEL_DATA_SOURCE,"--data-source"},
                    {AllSettingsEnum.SETTING_DATA_DIRECT_MODE, "--direct-mode"}
                };
        }
       
        public pioutil(string[] args)
        {
            // Use the FirstOrDefault extension method to read the (burned into the Assembly) version number.

            var assemblyInfoVersionAttribute = Assembly.GetExecutingAssembly()
                .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).FirstOrDefault() as
                AssemblyInformationalVersionAttribute;
            if (assemblyInfoVersionAttribute != null)
            {
                this.CLIVersionString = assemblyInfoVersionAttribute.InformationalVersion;
            }

            // Get the command collection for each instrument that we can handle. This first version supports
            // the PIO. So we would need to change this to a group of collections if we supported other types
            // of instruments.

            // There is only one type of PIO, so we only need 1 collection. But, other classes would need
            // 1 for each appropriate instrument object.
            //

            _Pio9216InstrumentCmdCollection = new PIO9216InstrumentCommandCollection();
            // The command list is built once and reused by listing, saving and querying, so its
            // order is the order in which settings appear on screen and in saved files.
            _PIO9216InstrumentCommandList = _Pio9216InstrumentCmdCollection.GetPio9216InstrumentCommandList();
            _userSpecifiedInstrumentNumberList = new List<int>();

            AllOptions options = new AllOptions();

            // Parse errors go to standard error so they stay separate from listed settings on
            // standard output.
            CommandLine.CommandLineParser parser = new CommandLine.CommandLineParser(new CommandLine.CommandLineParserSettings(Console.Error));

            // The long names here are meant to match the option names that the parser and the
            // instrument replies use; the query path prints from this map when a setting is
            // unsupported.
            _settingToLongNameMap = buildSettingToLongNameMap(options);

            // Detect and build a list of connected instruments. This list will contain an entry any
            // time the program finds an instrument that it can talk to via USB.
            //
            EvdavioInstrumentDetector myDetector = new EvdavioInstrumentDetector();
            // The scan opens a serial port for each unit found; every port must be closed on every
            // exit path, including the early returns below.
            _connectedInstrumentList = myDetector.ScanForEvdavioInstruments();

            // This dictionary maps an instrument number to an instrument control instance.
            //
            _instrumentNumberToControlInterfaceMap = new Dictionary<int, object>();
            foreach (EvdavioInstrumentInfo instrumentInfo in _connectedInstrumentList)
            {
                // Load the object references for our known instruments.
                //
                InstrumentType type = instrumentInfo.ModelTypeEnum;
                switch (type)
                {
                    // Only PIO_9216 units get a control object. Later code looks up any instrument
                    // number in _instrumentNumberToControlInterfaceMap, so it holds entries only
                    // for this type.
                    case InstrumentType.PIO_9216:
                        PIO9216DotNetInterface.PIO9216Control pioInst = 
                            new PIO9216Control(instrumentInfo.InstrumentSerialPort, instrumentInfo.InstrumentConnectionNumber);

                        // Add it to the dictionary...
                        //
                        _Pio9216InstrumentList.Add(pioInst);
                        // Dictionary.Add throws if two units report the same connection number, so
                        // numbers from the scan must be unique.
                        _instrumentNumberToControlInterfaceMap.Add(instrumentInfo.InstrumentConnectionNumber, pioInst);
                        break;
                    default:

                        // This is type that we don't support. Close the serial port and move on.
                        //
                        instrumentInfo.InstrumentSerialPort.Close();
                        break;
                }
            }

            // Parse the command line. Any command line problem would be printed from here.
            //
            if (false == parser.ParseArguments(args, options))
            {
                // Since we couldn't parse the file, end the app. The calling application will know the
                // program did not end successfully with the exit code set to 1.
                //
                Environment.Exit(1);
                return;
            }
            
            // Print out the list of connected instruments. And close any open serial ports.
            // The instrument info class will only have numbered instruments if they are
            // recognized by one of the known instrument DLLs.
            //
            if (_connectedInstrumentList.Count <= 0)
            {
                // When nothing is found, the arguments are ignored and only the banner, message
                // and help hint are printed.
                PrintCLIVersionInfo();
                Console.WriteLine("No Instruments Found");
                PrintHelpUsageLine();
                return;
            }
            else
            {
                // If there are no args - just print all the connected instrument information.
                //
                if (0 == args.Length)
                {
                    PrintCLIVersionInfo();
                    foreach (EvdavioInstrumentInfo instrumentInfo in _connectedInstrumentList)
                        instrumentInfo.DisplayInfoOnConsole();

                    PrintHelpUsageLine();
                    
                    // Close all PIO serial ports
                    foreach (PIO9216DotNetInterface.IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
                    {
                        cntrlInterface.GetInstrumentSerialPort().Close();
                    }
                    return;
                }
            }

            // If there are connected instruments, process command line...
            if (_connectedInstrumentList.Count >= 1)
                ProcessCommandLineOptions(options);

            // Now close our serial port!
            //
            foreach(IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
            {
                cntrlInterface.GetInstrumentSerialPort().Close();
            }
        }

        /// <summary>
        /// It was a verb and the command line is parsed, so process it.
        /// </summary>
        /// <param name="options"></param>
        private void ProcessCommandLineOptions(AllOptions options)
        {
            // Make a list of short name options for testing to see if we should print the current values.
            // 
            // Some states will cause us to not re-print the option.
            // 
            // Setting an option in the file will always print the current's value. So we 
            // need to test for them with this list.
            //
            List<string> shortNamesList = options.GetShortNameQueryList();

            // This is a potential problem if a user has specified the same instrument # using serial number
            // and # separately on the same instruction line.
            if (false == string.IsNullOrEmpty(options.SpecificInstrumentNumberString))
            {
                // A number or a serial number that matches no instrument gives -1, which then
                // fails the membership check below and is reported as not connected.
                int instrumentNumber = GetInstrumentNumberFromString(options.SpecificInstrumentNumberString);

                bool bNumberInList = false;
                
                //
                // Test to see if the instrument number is in our actual list of connected instruments.
                
                if (false == bNumberInList)
                {
                    foreach (PIO9216DotNetInterface.IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
                    {
                        EvdavioInstrumentInfo instInfo = cntrlInterface.getInstrumentInfo();

                        if (instrumentNumber == instInfo.InstrumentConnectionNumber)
                        {
                            bNumberInList = true;
                            break;
                        }
                    }
                }
                
                
                if (bNumberInList == true)
                {
                    // At most one number is added per run, so the per-setting code that uses index
                    // 0 covers every user choice.
                    _userSpecifiedInstrumentNumberList.Add(instrumentNumber);
                }
                else
                {
                    Console.WriteLine("ERROR: Specified instrument # " + options.SpecificInstrumentNumberString +
                                      " is not connected.");
                    // Returning here skips every later action on the line, including save, load
                    // and settings.
                    return;

                }
            }

            // Do save and load first so we don't conflict with command line settings.
            //
            if (false == string.IsNullOrEmpty(options.SaveFilename))
            {
                SaveCurrentSettingsToFile(options.SaveFilename);
            }

            // This could be a long list if the file has lots of options or contains other verbs. The extra
            // verbs will be ignored.
            //
            if (false == string.IsNullOrEmpty(options.OpenFilename))
            {
                LoadSettingsFromFile(options.OpenFilename);
            }
            
            if (options.IdentifyConnectedInstruments)
            {
                // _connectedInstrumentList should contain 1 and only 1 connection to each connected instrument.
                //
                foreach (EvdavioInstrumentInfo instrumentInfo in _connectedInstrumentList)
                    instrumentInfo.DisplayInfoOnConsole();
            }
            
            // List all settings for the instrument(s)
            //
            if (options.ListCurrentSettings)
            {
                if (_userSpecifiedInstrumentNumberList.Count > 0)
                {
                    foreach (int instNum in _userSpecifiedInstrumentNumberList)
                    {
                        // Connection numbers are used as indexes into _connectedInstrumentList,
                        // which assumes number n is the entry at position n.
                        EvdavioInstrumentInfo instInfo = _connectedInstrumentList[instNum];
                        ListSettingsForInstrument(instInfo);
                    }
                }
                else
                {
                    foreach (EvdavioInstrumentInfo instInfo in _connectedInstrumentList)
                    {
                        ListSettingsForInstrument(instInfo);
                    }
                }
            }

            // Now, we apply diagnostic and other "action" functions - things that change the response or update things:

            if (options.RestoreFactoryDefaults == true)
            {
                // We CAN do this for multiple instruments. Let's only do the first one for the
                // command line tool. For the GUI, we could do all connected instruments.
                //
                if (_userSpecifiedInstrumentNumberList.Count >= 1)
                {
                    // We CAN do this for multiple instruments. Let's only do the first one for the
                    // command line tool.
                    //
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    // As above, the instrument number doubles as a list index, and the map cast is
                    // valid only because the type was checked to be PIO_9216.
                    EvdavioInstrumentInfo instInfo = _connectedInstrumentList[instrumentNumber];
                    InstrumentType type = instInfo.ModelTypeEnum;
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216Control pioControl = 
                                (PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];

                            pioControl.RestoreFactoryDefaults();
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    foreach (EvdavioInstrumentInfo instInfo in _connectedInstrumentList)
                    {
                        int instrumentNumber = instInfo.InstrumentConnectionNumber;
                        InstrumentType type = instInfo.ModelTypeEnum;
                        switch (type)
                        {
                            case InstrumentType.PIO_9216:
                                // The cast needs a map entry, which exists only for PIO_9216
                                // units, so the type switch must run before the lookup.
                                PIO9216Control pioControl = (PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                                pioControl.RestoreFactoryDefaults();
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            if (options.SaveCurrentSettingsAsPowerOnDefaults == true)
            {
                // We CAN do this for multiple instruments. Let's only do the first one for the
                // command line tool. For the GUI, we could do all connected instruments.
                //
                if (_userSpecifiedInstrumentNumberList.Count >= 1)
                {
                    // Only the first specified instrument is changed; the rest of the list is
                    // ignored.
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    EvdavioInstrumentInfo instInfo = _connectedInstrumentList[instrumentNumber];
                    InstrumentType type = instInfo.ModelTypeEnum;
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216Control pioControl = (PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            pioControl.SaveCurrentSettingsAsPowerOnDefaults();
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // This line has no instrument numbers, so it applies to all connected instruments of 
                    // the same type.
                    foreach (EvdavioInstrumentInfo instInfo in _connectedInstrumentList)
                    {
                        int instrumentNumber = instInfo.InstrumentConnectionNumber;
                        InstrumentType type = instInfo.ModelTypeEnum;
                        switch (type)
                        {
                            case InstrumentType.PIO_9216:
                                PIO9216Control pioControl = (PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                                pioControl.SaveCurrentSettingsAsPowerOnDefaults();
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            
            if (false == string.IsNullOrEmpty(options.CaptureScreenToFile))
            {
                // Instrument number 0 is passed, but the capture method uses the single connected
                // unit and its map entry 0.
                CaptureScreenToFile(options.CaptureScreenToFile, 0);
            }

            // Queries and settings - only mix 1 setting per line!
            //
            // Apply the new settings to all instruments connected.
            //
            // For each option, if a special number was specified as an instument specifier, then we
            // apply the change to that serial port, only---other wise change all serial ports in our list.
            //
            // Note that the 'else' keyword on 'if' routines below prevent us from displaying setting
            // values in the form they are displayed when they are changed. When this happens, we just
            // want to update a setting, not display its current value again, because we already did.
            //
            if (options.MasterClockDirection != InOutDirectionEnum.Invalid)
            {
                // Applying a value skips the query for that setting on this line; the comment
                // above explains why the 'else' keeps the value from being printed twice.
                processNewMasterClockDirection(options.MasterClockDirection);
            }
            else if( shortNamesList.Contains("md") == true)
            {
                // Query the connected instruments and print each connected instrument's value for this
                // option.
                //
                QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_MASTER_DIRECTION);
            }

            if (options.FsMultiplier != null)
            {
                // The nullable value is unwrapped only inside the null check, so the cast cannot
                // throw here.
                processNewFsMultiplier((int)options.FsMultiplier);
            }
            else if (shortNamesList.Contains("fm") == true)
            {
                // Query the connected instruments and print each connected instrument's value for this
                // option.
                //
                QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_MASTER_FS_MULT);
            }

            if (options.MasterClockFrequency != null)
            {
                processNewMasterClockFrequency((int)options.MasterClockFrequency);
            }
            else
            {
                if (shortNamesList.Contains("mf") == true)
                {
                   QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_MASTER_FREQUENCY);
                }
            }

            if (options.FrameBitDirection != InOutDirectionEnum.Invalid)
            {
                processNewFrameBitDirection(options.FrameBitDirection);
            }
            else
            {
                if (shortNamesList.Contains("fd") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_FRAMEBIT_CONNECTOR_DIRECTION);
                }
            }

            if (options.FsFrequency != null)
            {
                processNewFsFrequency((int)options.FsFrequency);
            }
            else 
            {
                if (shortNamesList.Contains("fs") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_FRAMEBIT_FS_FREQ);
                }
            }

            if (options.FrameLength != null)
            {
                processNewFrameLength((int)options.FrameLength);
            }
            else
            {
                if (shortNamesList.Contains("fl") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_FRAMEBIT_FRAME_LENGTH);
                }
            }

            if (options.WordLength != null)
            {
                processNewWordLength((int)options.WordLength);
            }
            else
            {
                if (shortNamesList.Contains("wl") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_FRAMEBIT_WORD_LENGTH);
                }
            }

            if (options.DataDirection != InOutDirectionEnum.Invalid)
            {
                processNewDataDirection(options.DataDirection);
            }
            else
            {
                if (shortNamesList.Contains("dd") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_DATA_DIRECTION);
                }
            }

            if (options.StereoMono != StereoMonoEnum.Invalid)
            {
                processNewStereoMono(options.StereoMono);
            }
            else
            {
                if (shortNamesList.Contains("sm") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_DATA_STEREOMONO);
                }
            }

            if (options.DataJustification != DataJustificationEnum.Invalid)
            {
                processNewDataJustification(options.DataJustification);
            }
            else
            {
                if (shortNamesList.Contains("dj") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_DATA_JUSTIFICATION);
                }
            }

            if (options.DataOffset != null)
            {
                processNewDataOffset((int)options.DataOffset);
            }
            else
            {
                if (shortNamesList.Contains("do") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_DATA_OFFSET);
                }
            }

            if (options.DataSource != DataSourceEnum.Invalid)
            {
                processNewDataSource(options.DataSource);
            }
            else
            {
                if (shortNamesList.Contains("ds") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_DATA_REAR_PANEL_DATA_SOURCE);
                }
            }

            if (options.DirectMode != OnOffEnum.Invalid)
            {
                processNewDirectMode(options.DirectMode);
            }
            else
            {
                if (shortNamesList.Contains("dm") == true)
                {
                    QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.SETTING_DATA_DIRECT_MODE);
                }
            }

        }

        /// <summary>
        /// Called after the lines of a settings file have been parsed into the AllFileLoadOptions fields.
        /// </summary>
        /// <param name="options"></param>
        private void ProcessParsedFileLoadOptions(AllFileLoadOptions options)
        {
            // Each setting the file gives is applied the way the command line applies it, to all
            // instruments or to the one the user specified.
            if (options.MasterClockDirection != InOutDirectionEnum.Invalid)
            {
                processNewMasterClockDirection(options.MasterClockDirection);
            }
            if (options.FsMultiplier != null)
            {
                processNewFsMultiplier((int)options.FsMultiplier);
            }
            if (options.MasterClockFrequency != null)
            {
                processNewMasterClockFrequency((int)options.MasterClockFrequency);
            }
            if (options.FrameBitDirection != InOutDirectionEnum.Invalid)
            {
                processNewFrameBitDirection(options.FrameBitDirection);
            }
            if (options.FsFrequency != null)
            {
                processNewFsFrequency((int)options.FsFrequency);
            }
            if (options.FrameLength != null)
            {
                processNewFrameLength((int)options.FrameLength);
            }
            if (options.WordLength != null)
            {
                processNewWordLength((int)options.WordLength);
            }
            if (options.DataDirection != InOutDirectionEnum.Invalid)
            {
                processNewDataDirection(options.DataDirection);
            }
            if (options.StereoMono != StereoMonoEnum.Invalid)
            {
                processNewStereoMono(options.StereoMono);
            }
            if (options.DataJustification != DataJustificationEnum.Invalid)
            {
                processNewDataJustification(options.DataJustification);
            }
            if (options.DataOffset != null)
            {
                processNewDataOffset((int)options.DataOffset);
            }
            if (options.DataSource != DataSourceEnum.Invalid)
            {
                processNewDataSource(options.DataSource);
            }
            if (options.DirectMode != OnOffEnum.Invalid)
            {
                processNewDirectMode(options.DirectMode);
            }
        }

        void processNewMasterClockDirection(InOutDirectionEnum newDirection)
        {
            // When a setting is not supported, the check prints the reason itself, so callers
            // print nothing more.
            if (isSettingSupported(AllSettingsEnum.SETTING_MASTER_DIRECTION, _userSpecifiedInstrumentNumberList) == true)
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    // This loop relies on _Pio9216InstrumentList holding only PIO9216Control
                    // objects; each element is cast by the foreach.
                    foreach (PIO9216DotNetInterface.PIO9216Control cntrl in _Pio9216InstrumentList)
                    {
                        // The enums are converted by underlying value, so the local enum and the
                        // library enum must keep the same numbering.
                        PIO9216DotNetInterface.InOutDirectionEnum libraryDir = (PIO9216DotNetInterface.InOutDirectionEnum)newDirection;
                        cntrl.SetMasterClockDirection(libraryDir);
                    }
                }
                else
                {
                    // The type comes from indexing _connectedInstrumentList by the instrument
                    // number, which assumes number and position agree.
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            PIO9216DotNetInterface.InOutDirectionEnum libraryDir = (PIO9216DotNetInterface.InOutDirectionEnum)newDirection;
                            pioControl.SetMasterClockDirection(libraryDir);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewFsMultiplier(int newFsMult)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_MASTER_FS_MULT, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
                    {
                        cntrlInterface.SetMasterFsMultiplier(newFsMult);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            pioControl.SetMasterFsMultiplier(newFsMult);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewMasterClockFrequency(int newMasterClockFrequency)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_MASTER_FREQUENCY, _userSpecifiedInstrumentNumberList) == true)
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
                    {
                        cntrlInterface.SetMasterFrequency(newMasterClockFrequency);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            pioControl.SetMasterFrequency(newMasterClockFrequency);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewFrameBitDirection(InOutDirectionEnum newDirection)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_FRAMEBIT_CONNECTOR_DIRECTION, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
                    {
                        PIO9216DotNetInterface.InOutDirectionEnum libraryDir = (PIO9216DotNetInterface.InOutDirectionEnum)newDirection;
                        cntrlInterface.SetFrameBitDirection(libraryDir);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            PIO9216DotNetInterface.InOutDirectionEnum libraryDir = (PIO9216DotNetInterface.InOutDirectionEnum)newDirection;
                            pioControl.SetFrameBitDirection(libraryDir);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewFsFrequency(int newFsFrequency)
        {
            if(isSettingSupported(AllSettingsEnum.SETTING_FRAMEBIT_FS_FREQ, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
                    {
                        cntrlInterface.SetFsFreq(newFsFrequency);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            pioControl.SetFsFreq(newFsFrequency);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewFrameLength(int newFrameLength)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_FRAMEBIT_FRAME_LENGTH, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
                    {
                        cntrlInterface.SetFrameLength(newFrameLength);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            pioControl.SetFrameLength(newFrameLength);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewWordLength(int newWordLength)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_FRAMEBIT_WORD_LENGTH, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
                    {
                        cntrlInterface.SetWordLength(newWordLength);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            pioControl.SetWordLength(newWordLength);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewDataDirection(InOutDirectionEnum newDirection)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_DATA_DIRECTION, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.PIO9216Control cntrl in _Pio9216InstrumentList)
                    {
                        PIO9216DotNetInterface.InOutDirectionEnum libraryDir = (PIO9216DotNetInterface.InOutDirectionEnum)newDirection;
                        cntrl.SetDataDirection(libraryDir);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            PIO9216DotNetInterface.InOutDirectionEnum libraryDir = (PIO9216DotNetInterface.InOutDirectionEnum)newDirection;
                            pioControl.SetDataDirection(libraryDir);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewStereoMono(StereoMonoEnum newMode)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_DATA_STEREOMONO, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.PIO9216Control cntrl in _Pio9216InstrumentList)
                    {
                        PIO9216DotNetInterface.StereoMonoEnum libraryMode = (PIO9216DotNetInterface.StereoMonoEnum)newMode;
                        cntrl.SetStereoMono(libraryMode);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            PIO9216DotNetInterface.StereoMonoEnum libraryMode = (PIO9216DotNetInterface.StereoMonoEnum)newMode;
                            pioControl.SetStereoMono(libraryMode);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewDataJustification(DataJustificationEnum newJustification)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_DATA_JUSTIFICATION, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.PIO9216Control cntrl in _Pio9216InstrumentList)
                    {
                        // Left and Right share their numbers with the library's LeftJustified and
                        // RightJustified.
                        PIO9216DotNetInterface.DataJustificationEnum libraryJustification = (PIO9216DotNetInterface.DataJustificationEnum)newJustification;
                        cntrl.SetDataJustification(libraryJustification);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            PIO9216DotNetInterface.DataJustificationEnum libraryJustification = (PIO9216DotNetInterface.DataJustificationEnum)newJustification;
                            pioControl.SetDataJustification(libraryJustification);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewDataOffset(int newDataOffset)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_DATA_OFFSET, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.IPIO9216DotNetInterface cntrlInterface in _Pio9216InstrumentList)
                    {
                        cntrlInterface.SetDataOffset(newDataOffset);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            pioControl.SetDataOffset(newDataOffset);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewDataSource(DataSourceEnum newSource)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_DATA_REAR_PANEL_DATA_SOURCE, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.PIO9216Control cntrl in _Pio9216InstrumentList)
                    {
                        // As with the direction enums, DataSourceEnum and the library's
                        // RearPanelDataSourceEnum must share numeric values for this cast.
                        PIO9216DotNetInterface.RearPanelDataSourceEnum libraryDataSource = (PIO9216DotNetInterface.RearPanelDataSourceEnum)newSource;
                        cntrl.SetRearPanelDataSource(libraryDataSource);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            PIO9216DotNetInterface.RearPanelDataSourceEnum libraryDataSource = (PIO9216DotNetInterface.RearPanelDataSourceEnum)newSource;
                            pioControl.SetRearPanelDataSource(libraryDataSource);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void processNewDirectMode(OnOffEnum newDirectMode)
        {
            if (isSettingSupported(AllSettingsEnum.SETTING_DATA_DIRECT_MODE, _userSpecifiedInstrumentNumberList))
            {
                if (_userSpecifiedInstrumentNumberList.Count == 0)
                {
                    foreach (PIO9216DotNetInterface.PIO9216Control cntrl in _Pio9216InstrumentList)
                    {
                        // OnOffEnum values are cast by number into the library enum, so both must
                        // keep the same numbering.
                        PIO9216DotNetInterface.OnOffEnum libraryDirectMode = (PIO9216DotNetInterface.OnOffEnum)newDirectMode;
                        cntrl.SetDataDirectMode(libraryDirectMode);
                    }
                }
                else
                {
                    InstrumentType type = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
                    int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216DotNetInterface.PIO9216Control pioControl = 
                                (PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                            PIO9216DotNetInterface.OnOffEnum libraryDirectMode = (PIO9216DotNetInterface.OnOffEnum)newDirectMode;
                            pioControl.SetDataDirectMode(libraryDirectMode);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// This routine deals with the query of all connected instruments and prints all connected
        /// instruments' response.
        /// </summary>
        /// <param name="whichSetting"></param>
        private void QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum whichSetting)
        {
            // Query the connected instruments and print each connected instrument's value for this
            // option.
            //
            foreach (EvdavioInstrumentInfo instrumentInfo in _connectedInstrumentList)
            {
                // Print an instrument type line.
                Console.WriteLine(InstrumentNumberAndTypeText(instrumentInfo));

                // Units of other types still get a heading line and a blank line, but no value.
                InstrumentType type = instrumentInfo.ModelTypeEnum;
                switch (type)
                {
                    case InstrumentType.PIO_9216:

                        PIO9216InstrumentCommandInfo queryCommand = 
                            this._Pio9216InstrumentCmdCollection.FindInstrumentCommandInfo_PIO_9216(whichSetting);
                        // A false return means the command was missing or not valid for this unit,
                        // and the option is then reported as unsupported.
                        if (false == QueryInstrumentAndPrintValue_PIO_9216(queryCommand, instrumentInfo.InstrumentConnectionNumber))
                    {
                        Console.WriteLine(_settingToLongNameMap[whichSetting] + " (option not supported)");
                    }
                        break;
                    default:
                        break;
                }
                Console.WriteLine(" ");
            }
        }

        /// <summary>
        /// Sends the query for a specific setting type to a specific instrument number. The returned
        /// value is printed to the command line.
        /// </summary>
        /// <param name="queryCommand"></param>
        /// <param name="instrumentNumber"></param>
        /// <returns></returns>
        private bool QueryInstrumentAndPrintValue_PIO_9216(PIO9216InstrumentCommandInfo queryCommand, int instrumentNumber)
        {
            bool bSuccess = false;
            AllSettingsEnum allSetting = AllSettingsEnum.INVALID_SETTING;
            // FindInstrumentCommandInfo_PIO_9216 may give null for a setting with no PIO command;
            // that case counts as unsupported and nothing is sent.
            if (queryCommand != null)
            {
                allSetting = _Pio9216InstrumentCmdCollection.convertPio9216SettingToAllSetting(queryCommand.Setting);
                if (optionValidForSpecificInstruments(allSetting, instrumentNumber))
                {
                    Console.WriteLine(QueryInstrument_PIO_9216(queryCommand, instrumentNumber));
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Sends the query for a setting to the specific instrument number that is passed as a parameter. 
        /// Returns the setting's long name followed by the value that the instrument reported.
        /// </summary>
        /// <param name="queryCommand"></param>
        /// <param name="instrumentNumber"></param>
        /// <returns></returns>
        private string QueryInstrument_PIO_9216(PIO9216InstrumentCommandInfo queryCommand, int instrumentNumber)
        {
            // Everything after the first '=' is kept; if the reply has no '=', IndexOf returns -1
            // and the whole reply is kept, since Substring(0) returns the full string.
            string stringToReturn = ((PIO9216DotNetInterface.PIO9216Control)_instrumentNumberToControlInterfaceMap[instrumentNumber])
                .QueryInstrument(queryCommand.Setting);

            // Now, we're going to cut off all arguments on the return string. In this we're going to look for
            // the '=' sign:
            // ex: "PIO-9216 SN: 09001PIO-9216 fe23 G5 --frame-direction=IN"
            // Should look like: "IN"
            //
            // Assumptions:
            // 1) all settings follow PIO9216's design
            // 2) all settings are returned with an '=' sign followed by the response value
            stringToReturn= stringToReturn.Substring(stringToReturn.IndexOf('=') + 1);


            StringBuilder sb = new StringBuilder();

            sb.Append(queryCommand.LongName);
            sb.Append(" ");
            sb.Append(stringToReturn);

            return sb.ToString();
        }

        private void SaveCurrentSettingsToFile(string filename)
        {
            // This could be a problem if we have more than 1 connected instrument - the file
            // should contain entries specificially for each instrument specified.
            //
            int instCount = _connectedInstrumentList.Count;
            // With exactly one instrument, a PIO-9216, the file name is used as given and
            // instrument number 0 is queried; otherwise one file per PIO-9216 is written, named
            // with the unit's serial number.
            if (instCount == 1 && _connectedInstrumentList[0].ModelTypeEnum == InstrumentType.PIO_9216)
            {
                TextWriter saveFile = null;
                StringBuilder outputText = new StringBuilder();
                try
                {
                    saveFile = new StreamWriter(filename);
                }
                catch (Exception)
                {
                    outputText.Clear();
                    outputText.Append("ERROR: unable to create file:");
                    outputText.Append(filename);
                    Console.WriteLine(outputText.ToString());
                    return;
                }

                outputText.Clear();
                outputText.Append("Saving current settings to: ");
                outputText.Append(filename);
                Console.WriteLine(outputText.ToString());
                
                // The writer is flushed and closed even when a query throws.
                try
                {
                    queryInstrumentValuesAndSaveToFile(saveFile, 0);
                }
                finally
                {
                    saveFile.Flush();
                    saveFile.Close();
                }

                Console.WriteLine("Save completed.");
            }
            else
            {
                foreach (EvdavioInstrumentInfo instInfo in _connectedInstrumentList)
                {
                    // Only PIO-9216 units have a control object to query, so other units get no
                    // file.
                    if (instInfo.ModelTypeEnum != InstrumentType.PIO_9216)
                    {
                        continue;
                    }

                    // Each unit gets its own file in the directory of the given path, with the
                    // serial number added to the file name. For example, "out/cfg.txt" with
                    // serial "X1" becomes "out/cfg_X1.txt".
                    string fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(filename);
                    string ext = System.IO.Path.GetExtension(filename);

                    string newFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filename),
                        fileNameNoExt + "_" + instInfo.SerialNumberString + ext);

                    TextWriter saveFile = null;
                    StringBuilder outputText = new StringBuilder();
                    try
                    {
                        saveFile = new StreamWriter(newFilename);
                    }
                    catch (Exception)
                    {
                        outputText.Clear();
                        outputText.Append("ERROR: unable to create file:");
                        outputText.Append(newFilename);
                        Console.WriteLine(outputText.ToString());
                        // A file that cannot be created ends the whole save, so units later in the
                        // list get no file.
                        return;
                    }

                    outputText.Clear();
                    outputText.Append("Saving current settings to: ");
                    outputText.Append(newFilename);
                    Console.WriteLine(outputText.ToString());

                    try
                    {
                        queryInstrumentValuesAndSaveToFile(saveFile, instInfo.InstrumentConnectionNumber);
                    }
                    finally
                    {
                        saveFile.Flush();
                        saveFile.Close();
                    }

                    Console.WriteLine("Save completed.");
                }
            }
        }

        /// <summary>
        /// Queries every PIO-9216 setting of the instrument, prints each result such as
        /// "--frame-direction IN" to the console and writes it as a line of the save file.
        /// </summary>
        /// <param name="saveFile"></param>
        /// <param name="instrumentNumber"></param>
        private void queryInstrumentValuesAndSaveToFile(TextWriter saveFile, int instrumentNumber)
        {
            // Writing this header first matters because the loader skips lines that start with
            // "//" but stops reading at the first empty line, so the file must not contain blank
            // lines before the settings.
            saveFile.WriteLine("// Comment lines must have // at the start of the line.");

            foreach (PIO9216InstrumentCommandInfo queryCommand in this._PIO9216InstrumentCommandList)
            {
                // Each line has the form "<long name> <value>", for example "--frame-direction
                // IN", which the loader later splits on spaces back into two arguments.
                string queryResult = QueryInstrument_PIO_9216(queryCommand, instrumentNumber);
                Console.WriteLine(queryResult);
                saveFile.WriteLine(queryResult);
            }
        }

        /// <summary>
        /// Load the file specified.
        /// </summary>
        /// <param name="filename"></param>
        private void LoadSettingsFromFile(string filename)
        {
            TextReader loadFile = null;
            List<string> fileLinesAsCommandLine = new List<string>();
            try
            {
                // Any failure to open, whether a missing file, a bad path or denied access, is
                // reported the same way and the load is skipped.
                loadFile = new StreamReader(filename);
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR: unable to open file - " + filename);
                return;
            }

            //
            // Basically, we can just read the lines of the file into our string list and we have an exact
            // command line. Now, we can just feed this back into the command line parser.
            //
            // Each line is split on spaces into command line arguments. Reading stops at the first
            // empty line or at the end of the file.

            string currentLine = loadFile.ReadLine();
            // Reading stops at the first empty line as well as at end of file, so any settings
            // after a blank line are never loaded.
            while (false == string.IsNullOrEmpty(currentLine))
            {
                // Blow through comment lines.
                //
                while (currentLine != null && currentLine.StartsWith("//") == true)
                {
                    currentLine = loadFile.ReadLine();
                }
                if (currentLine == null)
                {
                    break;
                }

                // Split the current line into strings using the space character as the delimiter.
                String[] outputStringArray = currentLine.Split(' ');

                // Add the split/parsed/processed string array to the growing list
                fileLinesAsCommandLine.AddRange(outputStringArray);

                currentLine = loadFile.ReadLine();
            }
            loadFile.Close();

            // Convert the list to an array to use in the command line parser.
            //
            string[] argsArray = fileLinesAsCommandLine.ToArray();

            // A separate options type is used for file contents so that verbs not meant for files
            // are rejected or ignored by the parser rather than acted on.
            AllFileLoadOptions resultsObject = new AllFileLoadOptions();

            // Unlike the main parser, which reports to Console.Error, this parser reports file
            // errors to Console.Out.
            CommandLine.CommandLineParser newParser = new CommandLine.CommandLineParser(new CommandLine.CommandLineParserSettings(Console.Out));

            bool bParseSuccess = newParser.ParseArguments(argsArray, resultsObject);
            if (false == bParseSuccess)
            {
                Console.WriteLine("\n ERROR: File load failed because invalid option(s) were found in file: " + filename);
                return;
            }
            else
            {
                // Parsed file options are handed off here; loading has an effect only through what
                // this method does with them.
                ProcessParsedFileLoadOptions(resultsObject);
            }
        }

        private void PrintCLIVersionInfo()
        {
            // The flag makes sure the banner prints at most once per run, whichever path calls it
            // first.
            if (false == _cliVersionInfoDisplayed)
            {
                _cliVersionInfoDisplayed = true;

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Example Audio Instruments, PIO-9216 Control Utility");
                sb.AppendLine("Version " + this.CLIVersionString);
                Console.WriteLine(sb.ToString());
            }
        }

        private void PrintHelpUsageLine()
        {
            Console.WriteLine( "\n/? or --help for usage information");
        }

        private int GetInstrumentNumberFromString(string searchString)
        {
            int instNumber = -1;
            
            foreach (EvdavioInstrumentInfo instInfo in _connectedInstrumentList)
            {
                // A match on connection number is tried before a match on serial number, so a
                // serial number that looks like another unit's number picks that unit.
                if (true == string.Equals(instInfo.InstrumentConnectionNumber.ToString(), searchString))
                {
                    instNumber = instInfo.InstrumentConnectionNumber;
                    break;
                }
                else
                {
                    // Also check for a serial number string...
                    if (true == instInfo.SerialNumberString.Equals(searchString))
                    {
                        instNumber = instInfo.InstrumentConnectionNumber;
                        break;
                    }
                }
            }
            return instNumber;
        }

        private InstrumentType GetInstrumentTypeForSpecificInstrument(int instrumentNumber)
        {
            return _connectedInstrumentList[instrumentNumber].ModelTypeEnum;
        }


        /// <summary>
        /// This routine tests to see if the option can be supported on all connected instruments. It is
        /// strictly for option tests, not values.
        /// </summary>
        /// <param name="allSetting"></param>
        /// <returns></returns>
        private bool optionValidForAllConnectedInstruments(AllSettingsEnum allSetting)
        {
            bool bRtn = true;

            // A conversion that throws a SystemException counts as unsupported; this assumes the
            // conversion signals an unknown setting that way.
            try
            {
                foreach (EvdavioInstrumentInfo instrumentInfo in _connectedInstrumentList)
                {
                    InstrumentType type = instrumentInfo.ModelTypeEnum;
                    switch (type)
                    {
                        case InstrumentType.PIO_9216:
                            PIO9216Setting pio9216Setting = this._Pio9216InstrumentCmdCollection.ConvertAllSettingToPIO9216Setting(allSetting);
                            // The result is false if any one PIO unit fails the check; other types
                            // are never counted, so a list with no PIO units gives true.
                            if (false == _Pio9216InstrumentCmdCollection.isSettingValid(pio9216Setting))
                            {
                                bRtn = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (SystemException)
            {
                bRtn = false;
            }
            return bRtn;
        }

        /// <summary>
        /// This routine tests the value for each instrument's command that corresponds to the all_setting
        /// command.
        /// </summary>
        /// <param name="whichSetting"></param>
        /// <param name="testValue"></param>
        /// <returns></returns>
        private bool valueIsValidForAllConnectedInstruments(AllSettingsEnum whichSetting, object testValue)
        {
            bool bRtn = true;
            foreach (EvdavioInstrumentInfo instInfo in _connectedInstrumentList)
            {
                InstrumentType type = instInfo.ModelTypeEnum;
                switch (type)
                {
                    case InstrumentType.PIO_9216:
                        // PIO has exactly 1 for every all_setting option.
                        PIO9216Setting pio9216Setting = _Pio9216InstrumentCmdCollection.FindInstrumentCommandInfo_PIO_9216(whichSetting).Setting;
                        if (false == _Pio9216InstrumentCmdCollection.isLegalValue(pio9216Setting, testValue))
                        {
                            bRtn = false;
                        }
                        break;
                    default:
                        break;
                }
            }            
            return bRtn;
        }

        /// <summary>
        /// This tests the settings of an individual instrument for a group of instruments.
        /// </summary>
        /// <param name="allSetting"></param>
        /// <param name="instrumentNumber"></param>
        /// <returns></returns>
        private bool optionValidForSpecificInstruments(AllSettingsEnum allSetting, int instrumentNumber)
        {
            bool bRtn = false;

            // Search for the instrument's info with the instrument number, then check its type, then test
            // the corresponding command.
            EvdavioInstrumentInfo instInfo = null;
            foreach (EvdavioInstrumentInfo info in _connectedInstrumentList)
            {
                if (info.InstrumentConnectionNumber == instrumentNumber)
                {
                    instInfo = info;
                    break;
                }
            }
            // instInfo stays null when no unit has this number, and ModelTypeEnum then throws, so
            // callers must pass a connected number.
            InstrumentType type = instInfo.ModelTypeEnum;
            switch (type)
            {
                case InstrumentType.PIO_9216:
                    PIO9216Setting pio9216Setting = this._Pio9216InstrumentCmdCollection.ConvertAllSettingToPIO9216Setting(allSetting);
                    if (true == _Pio9216InstrumentCmdCollection.isSettingValid(pio9216Setting))
                    {
                        bRtn = true;
                    }
                    break;
                default:
                    break;
            }
            return bRtn;
        }

        /// <summary>
        /// This tests the value for an individual instrument's command that corresponds to the all_setting
        /// command.
        /// </summary>
        /// <param name="whichSetting"></param>
        /// <param name="instrumentNumber"></param>
        /// <param name="testValue"></param>
        /// <returns></returns>
        private bool isValueLegalForSpecificInstrument(AllSettingsEnum whichSetting, int instrumentNumber, object testValue)
        {
            bool bRtn = true;
            
            // Look up the instrument's info with the instrument number, then check its type, then test
            // the corresponding command.
            EvdavioInstrumentInfo instInfo = _connectedInstrumentList[instrumentNumber];
            InstrumentType type = instInfo.ModelTypeEnum;
            switch (type)
            {
                case InstrumentType.PIO_9216:
                    PIO9216Setting pio9216Setting = _Pio9216InstrumentCmdCollection.FindInstrumentCommandInfo_PIO_9216(whichSetting).Setting;
                    if (false == _Pio9216InstrumentCmdCollection.isLegalValue(pio9216Setting, testValue))
                    {
                        bRtn = false;
                    }
                    break;
                default:
                    break;
            }
            return bRtn;
        }

        private string InstrumentNumberAndTypeText(EvdavioInstrumentInfo instInfo)
        {
            // Get the contant to display before the instrument's listing...
            string typeText =
                EvdavioCommonDotNet.InstrumentModelEnum.InstrumentTypeToModelString(
                    GetInstrumentTypeForSpecificInstrument(instInfo.InstrumentConnectionNumber));

            StringBuilder sb = new StringBuilder();
            sb.Append("Instrument # ");
            sb.Append(instInfo.InstrumentConnectionNumber);
            sb.Append(" (" + typeText + ")");
            return sb.ToString();
        }

        private void ListSettingsForInstrument(EvdavioInstrumentInfo instInfo)
        {
            Console.WriteLine("Listing settings for " + InstrumentNumberAndTypeText(instInfo));
            switch(instInfo.ModelTypeEnum)
            {
                case InstrumentType.PIO_9216:
                    foreach (PIO9216InstrumentCommandInfo pioInfo in _PIO9216InstrumentCommandList)
                    {
                        QueryInstrumentAndPrintValue_PIO_9216(pioInfo, instInfo.InstrumentConnectionNumber);
                    }
                    break;
                default:
                    break;
            }
            // "\r" plus WriteLine's own line ending ends each listing with a blank-looking
            // separator line.
            Console.WriteLine("\r");
        }

        /// <summary>
        /// This is for testing command options only, not for values.
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="instNumber"></param>
        private void PrintNonSupportedOptionString(AllSettingsEnum setting, List<int> instNumber)
        {
            string optionString = _settingToLongNameMap[setting];
            // Only the first number in the list is named in the message.
            EvdavioInstrumentInfo instInfo = _connectedInstrumentList[instNumber[0]];

            StringBuilder sb = new StringBuilder();
            sb.Append(instInfo.ModelString);
            sb.Append(" does not support option: ");
            sb.Append(optionString);
            Console.WriteLine(sb.ToString());
        }

        private void PrintNonSupportedValueString(AllSettingsEnum whichSetting, object testValue, int instNumber)
        {
            string optionString = _settingToLongNameMap[whichSetting];
            EvdavioInstrumentInfo instInfo = _connectedInstrumentList[instNumber];

            //
            // Now, figure float vs int.
            //
            string testValueString = null;
            string maxValueString = null;
            string minValueString = null;

            InstrumentType type = instInfo.ModelTypeEnum;
            switch (type)
            {
                case InstrumentType.PIO_9216:
                    PIO9216InstrumentCommandInfo pioCmdInfo = _Pio9216InstrumentCmdCollection.FindInstrumentCommandInfo_PIO_9216(whichSetting);
                    // Only float and int values get text; any other type leaves all three strings
                    // null, which StringBuilder appends as nothing.
                    if (testValue is float)
                    {
                        testValueString = ((float)testValue).ToString();
                        minValueString = pioCmdInfo.MinFloat.ToString();
                        maxValueString = pioCmdInfo.MaxFloat.ToString();
                    }
                    else if (testValue is int)
                    {
                        testValueString = ((int)testValue).ToString();
                        minValueString = pioCmdInfo.MinInt.ToString();
                        maxValueString = pioCmdInfo.MaxInt.ToString();
                    }
                    break;
                default:
                    break;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("Value: ");
            sb.Append(testValueString);
            sb.Append(" for option: ");
            sb.Append(optionString);
            sb.Append(" is out of range for ");
            sb.AppendLine(instInfo.ModelString);
            sb.Append("Valid range is: [");
            sb.Append(minValueString + " ");
            sb.Append(maxValueString + "]");
            Console.WriteLine(sb.ToString());
        }

        private void PrintAllInstNoSupport(AllSettingsEnum setting)
        {
            string optionString = _settingToLongNameMap[setting];
            Console.WriteLine("Option: " + optionString + " is not supported by all connected instruments.");
        }

        private void PrintAllInstDoNotSupportValue(AllSettingsEnum whichSetting, object testValue)
        {
            string optionString = _settingToLongNameMap[whichSetting];

            // Convert value to string depending on type...
            string testValueString = null;
            if (testValue is float)
            {
                testValueString = ((float)testValue).ToString();
            }
            else if (testValue is int)
            {
                testValueString = ((int)testValue).ToString();
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("Value: ");
            sb.Append(testValueString);
            sb.Append(" for option: ");
            sb.Append(optionString);
            sb.Append(" is out of range for all connected instruments.");
            Console.WriteLine(sb.ToString());
        }


        private bool isSettingSupported(AllSettingsEnum whichSetting, List<int> whichInstruments)
        {
            bool bRtn = false;
            // Support is checked first across all connected units; checking a single unit is the
            // fallback only when exactly one unit was named.
            if (optionValidForAllConnectedInstruments(whichSetting))
            {
                bRtn = true;
            }
            else if (_userSpecifiedInstrumentNumberList.Count == 1)
            {
                if (true == this.optionValidForSpecificInstruments(whichSetting, _userSpecifiedInstrumentNumberList[0]))
                {
                    bRtn = true;
                }
                else
                {
                    PrintNonSupportedOptionString(whichSetting, _userSpecifiedInstrumentNumberList);
                }
            }
            else
            {
                PrintAllInstNoSupport(whichSetting);
            }
            return bRtn;
        }

        /// <summary>
        /// whichInstruments is read only when one unit was named; all other branches use the shared
        /// member list and the connected list.
        /// </summary>
        private bool rangeCheckValue(AllSettingsEnum whichSetting, List<int> whichInstruments, object testValue)
        {
            bool bRtn = false;
            if (valueIsValidForAllConnectedInstruments(whichSetting, testValue) == true)
            {
                bRtn = true;
            }
            else if(_userSpecifiedInstrumentNumberList.Count == 1 || _connectedInstrumentList.Count() == 1)
            {
                // Settings specific to the instrument's model or type
                int specificInstrument = 0;
                if (_userSpecifiedInstrumentNumberList.Count == 1)
                {
                    specificInstrument = whichInstruments[0];
                }

                if (isValueLegalForSpecificInstrument(whichSetting, specificInstrument, testValue) == true)
                {
                    bRtn = true;
                }
                else
                {
                    PrintNonSupportedValueString(whichSetting, testValue, specificInstrument);
                }
            }
            else
            {
                PrintAllInstDoNotSupportValue(whichSetting, testValue);
            }
            return bRtn;
        }

        private void CaptureScreenToFile(string filename, int instrumentNumber)
        {
            // Screen capture needs exactly one connected unit, so the unit at index 0 and map key
            // 0 are assumed to be that unit.
            if (1 != _connectedInstrumentList.Count)
            {
                Console.WriteLine("ERROR - this command only works if there is 1 instrument connected.");
                return;
            }

            InstrumentType type = this._connectedInstrumentList[0].ModelTypeEnum;
            switch (type)
            {
                case InstrumentType.PIO_9216:
                    // Cast the control interface for the 9216 as found in our map, then cast that to
                    // a 9216 control interface.
                    //
                    ((PIO9216Control) _instrumentNumberToControlInterfaceMap[0]).SaveScreenCaptureToFile(filename);
                    break;
                default:
                    Console.WriteLine("The connected instrument does not support screen capture.");
                    break;
            }

        }
        
        /// <summary>
        /// Converts the byte array to a text file with lines in the following form: time offset, digital value. The file
        /// can then be imported into logic analyzer software such as Saleae's logic program, for diagnostic purposes.
        /// </summary>
        /// <param name="dataArray"></param>
        /// <param name="outputFile"></param>
        /// <param name="sampleRate"></param>
        private void writeArrayToTxtFile(byte[] dataArray, TextWriter outputFile, uint sampleRate)
        {
            // bits counts every emitted bit across all bytes, so the time of bit n is n /
            // sampleRate. For example, at sampleRate 1000000, the third byte's first bit (n = 16)
            // is at 0.000016.
            uint bits = 0;
            double timeOffset;

            // The step is the amount of time between samples.
            double timeIncrement = 1.0 / sampleRate;

            foreach (byte outputByte in dataArray)
            {
                // Bits are written most significant first, so within each byte the earlier time
                // belongs to bit 7.
                for (int i = 7; i >= 0; i--)
                {
                    int bitValue = outputByte & (1 << i);
                    if (bitValue > 0)
                    {
                        // A set bit is written as 1 and a clear bit as -1, never as 0.
                        bitValue = 1;
                    }
                    else
                    {
                        bitValue = -1;
                    }

                    timeOffset = timeIncrement * bits++;


                    // Small time values such as 0.0000000326 need more digits than a short format gives, so
                    // the N012 format string is used.
                    //
                    outputFile.WriteLine("{0},{1}", timeOffset.ToString("N012"), bitValue);
                }
            }
        }
    }
}
