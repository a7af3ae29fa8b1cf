/*
 * Installs or removes the software for a USB dongle: an optional kernel driver, client libraries
 * and a monitor program, a network library with a server-name file, and a KLServer Windows
 * service. Main reads switches into the static fields, or runs mainForm when there are none, and
 * then DoInstall checks them and dispatches: the driver step first, then one of three nested file
 * installs, where server calls client and client calls local. Each step extracts embedded
 * resources into the temp folder with LoadFile, copies them into System32 (and SYSWOW64 on 64-bit
 * Windows), then deletes the temp copies. Steps return 0 or non-zero, DoInstall maps failures to
 * exitStatus, and Main passes the result to Environment.Exit. Progress is appended to a log under
 * ProgramData that each run empties at start.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Windows.Forms;

//This program will install the driver for all of the Dalroro items

namespace Install
{
    /// <summary>
    /// All state is static and shared, so Main, the getters and setters, and every install step
    /// read and write the same fields. Values set before DoInstall runs, from switches or from the
    /// setters, steer every step that follows.
    /// </summary>
    static class Installer
    {
        /// <summary>
        /// Set from Environment.Is64BitOperatingSystem, so it is true on both x64 and ARM64
        /// Windows. It selects the pnputil driver path and the System32 plus SYSWOW64 file layout.
        /// </summary>
        private static bool is64_bit = false;
        /// <summary>
        /// True only when IsWow64Process2 reports an ARM64 native machine. Because is64_bit is also
        /// true there, DoUninstall tests this flag before is64_bit.
        /// </summary>
        private static bool isARM = false;
        /// <summary>
        /// When true, DoInstall runs DoUninstall and returns before any dongle or install type is
        /// checked. RunDriverInstaller also reads it so that DPInst's missing-drivers code counts
        /// as success.
        /// </summary>
        private static bool uninstall = false;
        /// <summary>
        /// Suppresses the success messages and a few notices, while error boxes still show. On
        /// 32-bit Windows it also appends /Q to the DPInst command line.
        /// </summary>
        private static bool quiet = false;

        /// <summary>
        /// Holds a dongleTypeSelected value as an int. NONE (0) is accepted only for a client
        /// install.
        /// </summary>
        private static int dongleType = 0;
        /// <summary>
        /// Holds an installTypeSelected value as an int. Console runs start it at INSTALL_LOCAL, so
        /// NONE can reach DoInstall only through setInstallType.
        /// </summary>
        private static int installType = 0;

        /// <summary>
        /// Server host name written to tcpipsvr.dat when IPAddress is null. When this is empty too,
        /// the file is written empty.
        /// </summary>
        private static String servername = "";
        /// <summary>
        /// This field has the same name as the System.Net.IPAddress type, yet IPAddress.TryParse in
        /// Main still binds to the type's static method. A failed parse stores null here. When it
        /// is not null, it takes precedence over servername.
        /// </summary>
        private static IPAddress IPAddress = null;

        /// <summary>
        /// Root of the system drive, for example "C:\" from "C:\Windows\System32". Install paths
        /// are built by appending relative paths such as Windows\System32\ to it, which works
        /// because the root ends in a separator.
        /// </summary>
        private static String systemDirectory = null;
        /// <summary>
        /// Comes from Path.GetTempPath, which ends in a separator. LoadFile, CopyFile and
        /// RunDriverInstaller join it to file names by plain string concatenation.
        /// </summary>
        private static String tempFolderPath;
        private static String logfile;

        /// <summary>
        /// Side output of DoesKLServerExist, meaningful only right after a call that found the
        /// service. When the service is absent, the flag keeps whatever value it held before.
        /// </summary>
        private static bool isKLServerRunning = false;
        /// <summary>
        /// Process exit codes that Main passes to Environment.Exit. DoInstall picks one per failing
        /// step, and 0 stands for success of both install and uninstall.
        /// </summary>
        private enum exitStatus
        {
            INSTALL_UNINSTALL_SUCCESS = 0x0,
            UNINSTALL_ERROR = 0x1,
            INVALID_PARAMETERS = 0x2,
            DRIVER_INSTALLATION_ERROR = 0x3,
            LOCAL_INSTALL_ERROR = 0x4,
            CLIENT_INSTALL_ERROR = 0x5,
            SERVER_INSTALL_ERROR = 0x6,
            UNIDENTIFIED_INSTALL_ERROR = 0x7
        };
        /// <summary>
        /// The installs are nested: the server install includes the client install, and the client
        /// install includes the local install. This is because DoServerInstall and DoClientInstall
        /// each run the step below first.
        /// </summary>
        internal enum installTypeSelected
        {
            NONE = 0x0,
            INSTALL_LOCAL = 0x1,
            INSTALL_CLIENT = 0x2,
            INSTALL_SERVER = 0x3
        };
        /// <summary>
        /// A dongle type with value 2 runs the driver installer before the files are copied. Value
        /// 1 skips the driver step entirely.
        /// </summary>
        internal enum dongleTypeSelected
        {
            NONE = 0x0,
            DALRORO_3 = 0x1,
            DALRORO_2 = 0x2
        };
        /// <summary>
        /// Written by DoInstall, or through setExitCode, and read by Main once when it exits.
        /// </summary>
        private static int exitCode = 0;
        /// <summary>
        /// True when any switch was given. Result and success boxes are then replaced by console
        /// text, although error boxes raised inside the helpers still appear.
        /// </summary>
        private static bool isConsole = false;

        /// <summary>
        /// Lets this windowed program write to the console of the command prompt that started it.
        /// Main detaches again with FreeConsole before exiting.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessID);

        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        /// <summary>
        /// Reports the native machine type even when the process itself runs under emulation. On
        /// Windows versions without this export the call throws, and isARMArch catches that.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool IsWow64Process2(IntPtr process, out ushort processMachine,
          out ushort nativeMachine);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();
        /// <summary>
        /// Passed to AttachConsole to select the console of the parent process.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;
        /// <summary>
        /// DPInst.exe exit codes checked in RunDriverInstaller's switch. Any code not named in a
        /// case goes to the default branch and fails the driver step; this includes the
        /// already-installed and file-permission values.
        /// </summary>
        private const uint DPINST_SUCCESS = 0x00000001;
        private const uint DPINST_UNINSTALL_SUCCESS = 0x00000000;
        private const uint DPINST_ERROR_NO_DEVICE = 0x00000100;
        private const uint DPINST_SUCCESS_REBOOTREQUESTED = 0x40000001;
        private const uint DPINST_SUCCESS_ALREADY_INSTALLED = 0x40000101;
        private const uint DPINST_ERROR_MISSING_DRIVERS = 0x80000000;
        private const uint DPINST_ERROR_DRIVER_PRESENT_NO_INSTALL = 0x80010000;
        private const uint DPINST_ERROR_FAILED_FILE_PERMISSIONS = 0x80010100;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for mainForm and the message boxes.
        /// Every path ends the process through Environment.Exit with the same value that it would
        /// return.
        /// </summary>
        [STAThread]
        static int Main(string[] Args)
        {
            tempFolderPath = Path.GetTempPath(); //get temp path
            is64_bit = Environment.Is64BitOperatingSystem;
            systemDirectory = Path.GetPathRoot(Environment.SystemDirectory == "" ? "/" : Environment.SystemDirectory); // "" under Mono, whose root is "/"
   
            // Attaches before any Console call so that console runs print to the calling prompt.
            // With no parent console the call fails and Console output has nowhere to show.
            AttachConsole(ATTACH_PARENT_PROCESS);

            // The second argument starts with a backslash, so Path.Combine returns it unchanged.
            // The log therefore resolves under \ProgramData on the current drive rather than being
            // joined to systemDirectory.
            logfile = Path.Combine(systemDirectory, @"\ProgramData\DALRORO\dalroro.log");

            try
            {
                Console.WriteLine();
                // Creates the folder first because File.WriteAllText does not create directories.
                // The empty WriteAllText that follows clears any log left by a previous run.
                Directory.CreateDirectory(Path.Combine(systemDirectory, @"\ProgramData\DALRORO"));
                File.WriteAllText(logfile, "");
                // isARMArch writes through WriteLog, so it must run only after the log file
                // exists.
                isARM = isARMArch();
                string architecture;
                if (isARM) architecture = "ARM64";
                else if (is64_bit) architecture = "64-bit";
                else architecture = "32-bit";
                // The header ties each log to the machine, the installer assembly version and the
                // exact command line of the run.
                File.AppendAllText(logfile, 
                    "=============================================================\n" +
					"DALRORO Installer logfile.\n" +
					"=============================================================\n" +
					"\n" +
					"System information.\n"+ 
					"Windows Version: " + Environment.OSVersion?.ToString() + ", " + architecture + "\n" +
					".NET version: " + Environment.Version?.ToString() + "\n" +
					"System Directory: " + systemDirectory + "\n" +
					"Temp Directory: " + tempFolderPath + "\n" +
                    "Install version: "+ Assembly.GetExecutingAssembly().GetName().Version?.ToString() + "\n" +
					"Arguments: " + string.Join(" ", Args) + "\n" +
					"\n" +
					"=============================================================\n");
			}
            catch (Exception ex)
            {
				// A logging failure is not fatal. WriteLog swallows every later write error, so
				// the install carries on without a log.
				MessageBox.Show("Failed to create log file for DALRORO installer. Error: " + ex.Message + "\nContinuing installation without logging.", "DALRORO Install", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // With no arguments the form runs until it is closed. Whatever exitCode holds at that
            // point, set by DoInstall or through setExitCode, becomes the process exit code.
            if (Args.Length == 0)
            {
                isConsole = false;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new mainForm());
                WriteLog("Installer finishing with exit code: " + exitCode + "\n");
				Environment.ExitCode = exitCode;
                Environment.Exit(exitCode);
                return exitCode;

            }
            else
            {
                // Any switch selects console mode with a local install as the default, so /D or /F
                // alone performs a standalone install.
                isConsole = true;
                installType = (int)installTypeSelected.INSTALL_LOCAL;
                // Any help form ends the run with exit code 0 before other switches are read.
                if (Args.Contains("/?") || Args.Contains("?") || Args.Contains("/help") || Args.Contains("help"))
                {
                    Console.WriteLine(
                                      "DONGLE INSTALLATION UTILITY\n" +
                                      "\n" +
                                      "COMMAND LINE OPTIONS\n" +
                                      "\n" +
                                      "This utility can be launched with one or more optional command line \n" +
                                      "parameters, space separated. An installation type and dongle type must be selected.\n" +
                                      "\n" +
                                      "An example of proper syntax for mutliple options is as follows:\n" +
                                      "    Install.exe /Q /A /D\n" +
                                      "\n" +
                                      "Valid Command Line Installation Options:\n" +
                                      "\n" +
                                      "/A - Perform 'standalone' installation\n" +
                                      "/S - Perform 'server' installation\n" +
                                      "/C - Perform 'client' installation\n" +
                                      "/D - DALRORO 2 installation (w/driver)\n" +
                                      "/F - DALRORO 3 or Fortress installation (driverless)\n" +
                                      "/Q - Quiet mode - Only FATAL error messages are displayed.\n" +
                                      "/U - Uninstall - delete previously installed files.\n" +
                                      "\n" +
                                      "No Arguments - Display GUI\n" +
                                      "\n" +
                                      "Arguments from previous install versions still avaiable. Please update to the new parameters at your convenience.");
                    Environment.ExitCode = exitCode;
                    Environment.Exit(exitCode);
                    return exitCode;
                }

                // Switches are matched as whole arguments, only in their listed upper or lower
                // case forms. For example "/u" works, but a switch with extra text attached is not
                // recognised.
                if (Args.Contains("/U") || Args.Contains("/u"))
                {
                    uninstall = true;
                }

                // /B is not listed in the help text but selects the same dongle type as /D.
                if (Args.Contains("/D") || Args.Contains("/d") || Args.Contains("/B") || Args.Contains("/b"))
                {
                    dongleType = (int)dongleTypeSelected.DALRORO_2;
                }
                // This check comes after the /D and /B check, so when both kinds of switch are
                // given, the DALRORO 3 (driverless) type wins.
                if (Args.Contains("/F") || Args.Contains("/f"))
                {
                    dongleType = (int)dongleTypeSelected.DALRORO_3;
                }

                // Install-type switches are applied in the order /A, /C, /S, so the last one in
                // that order wins. For example "/A /C myhost /S" ends as a server install, with
                // servername still taken from /C.
                if (Args.Contains("/A") || Args.Contains("/a"))
                {
                    installType = (int)installTypeSelected.INSTALL_LOCAL;
                }

                if (Args.Contains("/C") || Args.Contains("/c"))
                {
                    installType = (int)installTypeSelected.INSTALL_CLIENT;  
                    // Scans every position for /C, so when several /C switches appear, the last
                    // one that has a usable value sets the server.
                    for (int i = 0; i < Args.Length; i++)
                    {
                        if (Args[i].Equals("/C") || Args[i].Equals("/c"))
                        {
                            // The argument after /C is used only when it exists and is not a known
                            // switch; a following switch short-circuits the test before TryParse
                            // runs. Text that parses as an IP address is stored by TryParse in
                            // IPAddress, and the negation then skips servername. Otherwise
                            // TryParse leaves IPAddress null and the text goes to servername, as
                            // "myhost" does for "/C myhost".
                            if (i + 1 < Args.Length &&
                                !(Args[i + 1].Equals("/U") || Args[i + 1].Equals("/u") || Args[i + 1].Equals("/D") ||
                                Args[i + 1].Equals("/d") || Args[i + 1].Equals("/S") || Args[i + 1].Equals("/s") ||
                                Args[i + 1].Equals("/Q") || Args[i + 1].Equals("/q") || Args[i + 1].Equals("/F") ||
                                Args[i + 1].Equals("/f") || Args[i + 1].Equals("/A") || Args[i + 1].Equals("/a") ||
                                Args[i + 1].Equals("/B") || Args[i + 1].Equals("/b") || Args[i + 1].Equals("/NB") ||
                                Args[i + 1].Equals("/nb") || Args[i + 1].Equals("/C") || Args[i + 1].Equals("/c") || IPAddress.TryParse(Args[i + 1], out IPAddress)))
                            {
                                servername = Args[i + 1]; //get the IP Address/dns
                            }
                        }
                    }
                }

                // /NB selects the server install like /S. Being checked last, it overrides both /A
                // and /C.
                if (Args.Contains("/S") || Args.Contains("/s") || Args.Contains("/NB") || Args.Contains("/nb"))
                {
                    installType = (int)installTypeSelected.INSTALL_SERVER;
                }

                if (Args.Contains("/Q") || Args.Contains("/q"))
                {
                    quiet = true;
                }
            }
            // Only console runs reach this point, because the GUI branch has already exited.
            DoInstall();
            Console.Write("Installer finishing with exit code: " + exitCode + "\n");
            WriteLog("Installer finishing with exit code: " + exitCode + "\n");
            // Releases the parent console before the process ends.
            FreeConsole();
            Environment.ExitCode = exitCode;
            Environment.Exit(exitCode);
            return exitCode;
        }

        #region utility methods
        /// <summary>
        /// Asks Windows for the native machine type of this process and compares it with 0xAA64,
        /// the ARM64 machine value, so x64, x86 and any other value give false. A false return from
        /// the API is turned into a Win32Exception carrying the last error. Any exception,
        /// including a missing API on older Windows, is logged and yields false.
        /// </summary>
        private static bool isARMArch()
        {
            try
            {
                ushort pProcessMachine = 0, pNativeMachine = 0;
                if (!IsWow64Process2(GetCurrentProcess(), out pProcessMachine, out pNativeMachine))
                {
                    throw new Win32Exception();
                }

                // The machine number is logged in decimal, so ARM64 appears as 43620.
                WriteLog("Reports system as: " + pNativeMachine + "\n");
                return pNativeMachine == 0xAA64;
            }
            catch (Exception ex)
            {
                WriteLog("ARM Architecture Detection Error: " + ex + "\n");
                return false;
            }
        }
        /// <summary>
        /// Extracts the named embedded resource to tempFolderPath + filename. FileMode.CreateNew
        /// throws an IOException when that file already exists; any IOException is only logged, so
        /// an existing temp file stays as it is and later steps use it. Other failures, for example
        /// a resource name that is not found, show an error box. Neither case throws, so a file
        /// that was not extracted surfaces later, when CopyFile or the driver installer cannot find
        /// it.
        /// </summary>
        private static void LoadFile(String resourceName, String filename)
        {
            //basically copy files from the resources to a temp directory
            try
            {
                // Both streams are closed on the failure paths too.
                using (Stream instream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                using (FileStream outstream = new FileStream((tempFolderPath + filename), FileMode.CreateNew))
                {
                    // Copies one byte at a time for Length bytes, relying on the resource stream
                    // reporting its Length.
                    for (int i = 0; i < instream.Length; i++)
                        outstream.WriteByte((byte)instream.ReadByte());
                }
            }
            catch (IOException e)
            {
                if (!quiet)
                {
                    WriteLog("File may already exist in temporary directory, skipping file load: " + e.Message + "\n");
                }
            }
            catch (Exception e)
            {
                WriteLog("An error occured while loading files into temporary directory.\nError: " + e.Message + "\n");
                MessageBox.Show("An error occured while loading files into temporary directory.\n\n" + filename + "\nError: " + e.Message, "File Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return;
        }
        /// <summary>
        /// Copies a file from the temp folder to destination + filename, so destination must end in
        /// a separator, as every caller's Windows\System32\ style path does. File.Copy does not
        /// overwrite, so an existing target raises an IOException and is replaced by deleting it
        /// and copying again. Any failure that remains is logged, shown, and rethrown as
        /// IOException; the calling step's catch turns that into -1.
        /// </summary>
        private static void CopyFile(string filename, String destination)
        {
            try
            {
                File.Copy(tempFolderPath + filename, destination + filename);
            }
            catch (Exception e)
            {
                // A file already at the destination is replaced: deleted, then copied again. Any
                // other failure goes to the failure branch.
                if (e is IOException && File.Exists(destination + filename))
                {
                    try
                    {
                        DeleteFile(filename, destination);
                        File.Copy(tempFolderPath + filename, destination + filename);
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error copying files to approriate directories: " + ex.Message + "\n");
                        MessageBox.Show("Error copying files to approriate directories: " + ex.Message, "Error", MessageBoxButtons.OK);
                        throw new IOException("Unable to copy files. Installation failed.");
                    }
                }
                else
                {
                    WriteLog("Error copying files to approriate directories: " + e.Message + "\n");
                    MessageBox.Show("Error copying files to approriate directories: " + e.Message, "Error", MessageBoxButtons.OK);
                    throw new IOException("Unable to copy files. Installation failed.");
                }
            }
        }

        /// <summary>
        /// Writes content to destination\filename, creating the file or overwriting it, and an
        /// empty content string gives an empty file. On failure it names the destination "Local
        /// folder" when the destination is empty, reports the error, and throws IOException.
        /// </summary>
        private static void CreateAndUpdateFile(String filename, String destination, String content)
        {
            try
            {
                File.WriteAllText(Path.Combine(destination, filename), content);
            }
            catch (Exception e)
            {
                if (destination.Equals(""))
                {
                    destination = "Local folder";
                }
                WriteLog("Error while attempting to create file. Error: " + e.Message + "\n");
                MessageBox.Show("Failed to create file: " + filename + " at " + destination + ". Error: " + e.Message);
                throw new IOException("Unable to create files. Installation failed.");
            }
        }

        /// <summary>
        /// Deleting a file that does not exist does nothing. A failed delete is logged, shown and
        /// thrown as IOException, which ends the caller's sequence of steps.
        /// </summary>
        private static void DeleteFile(String filename, String destination)
        {
            try
            {
                if (File.Exists(Path.Combine(destination, filename)))
                {
                    File.Delete(Path.Combine(destination, filename));
                }
            }
            catch (Exception e)
            {
                if (destination.Equals(""))
                {
                    destination = "Local folder";
                }
                WriteLog("Error while attempting to delete files. Error: " + e.Message + "\n");
                MessageBox.Show("Failed to delete file: " + filename + " from " + destination + ":" + e.Message);
                throw new IOException("Delete files failed to complete");
            }
        }

        //Runs a command from the command prompt
        private static int RunCMDCommand(String command)
        {
            // Runs cmd with the given arguments, which callers begin with /C so that cmd exits
            // after the single command. The call blocks until cmd exits and returns cmd's exit
            // code, which under /C is the command's own code, so a failing sc call gives a
            // non-zero result.
            Process cmdproc = new Process();
            cmdproc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            cmdproc.StartInfo.FileName = "CMD.exe";
            cmdproc.StartInfo.Arguments = command;
            cmdproc.Start();
            cmdproc.WaitForExit();

            return cmdproc.ExitCode;
        }

        /// <summary>
        /// Looks up the service by its exact name among all installed services and returns false
        /// when it is absent, without touching isKLServerRunning. When the service is present, the
        /// flag is false only for the Stopped status, so a service that is still starting or
        /// stopping counts as running.
        /// </summary>
        private static bool DoesKLServerExist()
        {
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "KLServer");

            if (service == null)
            {
                return false;
            }

            if (service.Status == ServiceControllerStatus.Stopped)
            {
                isKLServerRunning = false;
            }
            else
            {
                isKLServerRunning = true;
            }
            return true;
        }
        #endregion

        #region Installable methods
        /// <summary>
        /// Runs the chosen operation and turns its outcome into exitCode. Uninstall short-circuits
        /// everything else. Otherwise the dongle and install types are validated, then the driver
        /// step runs for the driver dongle type, then the file step for the install type. A
        /// non-zero result from any step skips the later steps and leads to the failure report at
        /// the end.
        /// </summary>
        public static void DoInstall()
        {

            // Holds the result of the most recent step, where 0 means success and any other number
            // means failure.
            int value = 0x0;

            if (uninstall)
            {
                WriteLog("\nPerforming uninstall.\n");
                Console.WriteLine("Performing uninstall.");
                value = DoUninstall();
                // Success messages are skipped in quiet mode, but exitCode is set to 0 either way.
                if (0 == value)
                {
                    if (!quiet)
                    {
                        WriteLog("Uninstall successful.\n");
                        Console.Write("Uninstall successful!");
                        if (!isConsole)
                        {
                            MessageBox.Show("Uninstall Successful!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    exitCode = (int)exitStatus.INSTALL_UNINSTALL_SUCCESS;
                    return;
                }
                else
                {
                    // Failure is reported even in quiet mode, and the GUI run also gets an error
                    // box.
                    WriteLog("Uninstall exited with errors" + value + "\n");
                    Console.Write("Uninstall exited with errors" + value + "\n");
                    if (!isConsole)
                    {
                        MessageBox.Show("Uninstall Failed!\n Please report any errors to DALRORO support at support@dalroro.com", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    exitCode = (int)exitStatus.UNINSTALL_ERROR;
                    return;
                }
            }

            // A client install may run without a dongle type because it installs no driver, while
            // local and server installs require one.
            if (dongleType == (int)dongleTypeSelected.NONE && installType != (int)installTypeSelected.INSTALL_CLIENT)
            {
                Console.WriteLine("No Dongle Type selected. Aborting installation.");
                exitCode = (int)exitStatus.INVALID_PARAMETERS;
                WriteLog("Invalid installation parameters. Exiting...\n");
                return;
            }

            // Reachable only in GUI runs, because console runs default installType to local.
            if (installType == (int)installTypeSelected.NONE)
            {
                Console.WriteLine("No Installation Type selected. Aborting installation.");
                WriteLog("Invalid installation parameters. Exiting...\n");
                exitCode = (int)exitStatus.INVALID_PARAMETERS;
                return;
            }

            if (dongleType == (int)dongleTypeSelected.DALRORO_2) //dalroro 2 installation
            {
                
                WriteLog("\nPerforming DALRORO 2 driver installation.\n");
                Console.WriteLine("Running DALRORO 2 driver installation");
                // /F reaches DPInst only on 32-bit Windows; the 64-bit and ARM paths in
                // RunDriverInstaller ignore their argument.
                value = RunDriverInstaller("/F ");
                if (value != 0)
                {
                    exitCode = (int)exitStatus.DRIVER_INSTALLATION_ERROR;
                    WriteLog("Error during driver installation. Error: " + value + "\n");
                    Console.WriteLine("Error during driver installation. Error: " + value);
                }
                    
            } //if dalroro 3 driverless installation do nothing and carry on with the installation

            // value is still 0 here unless the DALRORO 2 driver install failed. In that case the
            // file install is skipped, and the failure branch below reports the driver error with
            // exitCode 3 left in place.
            if (value == 0)
            {
                // Each case calls a step that returns 0 or -1 and maps -1 to that step's own exit
                // status.
                switch (installType)
                {
                    case (int)installTypeSelected.INSTALL_LOCAL:
                        WriteLog("\nPerforming local installation.\n");
                        Console.WriteLine("Performing local installation.");
                        value = DoLocalInstall();
                        if (value != 0)
                        {
                            exitCode = (int)exitStatus.LOCAL_INSTALL_ERROR;
                            
                        }
                        break;
                    case (int)installTypeSelected.INSTALL_CLIENT:
                        WriteLog("\nPerforming client installation\n");
                        Console.WriteLine("Performing client installation");
                        value = DoClientInstall();
                        if (value != 0)
                        {
                            exitCode = (int)exitStatus.CLIENT_INSTALL_ERROR;
                        }
                        break;
                    case (int)installTypeSelected.INSTALL_SERVER:
                        WriteLog("\nPerforming server installation.\n");
                        Console.WriteLine("Performing server installation.");
                        value = DoServerInstall();
                        if (value != 0)
                        {
                            exitCode = (int)exitStatus.SERVER_INSTALL_ERROR;
                        }
                        break;
                    default:
                        // An installType outside the enum, which setInstallType allows, fails here
                        // with INVALID_PARAMETERS.
                        value = -1;
                        WriteLog("Invalid installation parameters. \n");
                        MessageBox.Show("Installation Type Error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        exitCode = (int)exitStatus.INVALID_PARAMETERS;
                        break;
                }
            }
            // If the driver step failed, value still holds its non-zero code, so this falls to the
            // failure branch with the exitCode that step set.
            if (value == 0)
            {
                if (!quiet)
                {
                    WriteLog("\nInstallation reports no errors.\n");
                    Console.Write("Installation successful!\n");
                    if (!isConsole)
                    {
                        MessageBox.Show("Installation Successful!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                exitCode = (int)exitStatus.INSTALL_UNINSTALL_SUCCESS;
                return;
            }
            else
            {
                // This branch only reports; exitCode keeps the value set by the failing step.
                WriteLog("\nInstallation reports error code: " + value + "\n");
                Console.WriteLine("Installation reports error code: " + value);
                if (!isConsole)
                {
                    MessageBox.Show("Installation Failed!\n Please report any errors to DALRORO support at support@dalroro.com", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Reverses the install in three stages: remove the driver, stop and delete the KLServer
        /// service, then delete the copied files. On ARM and 64-bit, a driver failure is remembered
        /// but the later stages still run; on 32-bit a driver failure returns at once. Any
        /// exception, for example from DeleteFile, makes the result -1.
        /// </summary>
        private static int DoUninstall()
        {
            int returnVal = 0;
            try
            {
                // On ARM the driver is removed through pnputil; the KLServer service and the copied
                // files are then removed below, as on 64-bit.
                if (isARM) //different driver installation method for ARM systems.
                {
                    // pnputil deletes a package by its published oemNN.inf name only, so the
                    // staged usbkey64.inf packages are looked up first.
                    foreach (var publishedName in FindOemInfNames(new List<string> { "usbkey64.inf" }))
                    {
                        Process pnpDriverUninstall = new Process();

                        pnpDriverUninstall.StartInfo.FileName = "pnputil.exe";
                        pnpDriverUninstall.StartInfo.UseShellExecute = false;
                        pnpDriverUninstall.StartInfo.RedirectStandardOutput = true;
                        pnpDriverUninstall.StartInfo.RedirectStandardError = true;
                        pnpDriverUninstall.StartInfo.CreateNoWindow = true;
                        pnpDriverUninstall.StartInfo.Arguments = "/delete-driver " + publishedName + " /uninstall";
                        pnpDriverUninstall.Start();
                        pnpDriverUninstall.WaitForExit();
                        // Each published package is removed on its own. One failure sets -1, but
                        // the loop continues with the rest.
                        if (pnpDriverUninstall.ExitCode != 0)
                        {
                            WriteLog("Error detected on pnp util uninstall: " + pnpDriverUninstall.ExitCode);
                            Console.WriteLine("Error detected on pnp util uninstall: " + pnpDriverUninstall.ExitCode);
                            if (!isConsole)
                            {
                                MessageBox.Show("Error detected on pnp util uninstall: " + pnpDriverUninstall.ExitCode);
                            }
                            returnVal = -1;
                        }
                    }
                }
                else if (is64_bit)
                {
                    // Both INF names are searched, so a package staged from either INF is removed.
                    var targetOriginalNames = new List<string> { "usbkey.inf", "usbkey64.inf" };
                    var publishedNames = FindOemInfNames(targetOriginalNames);

                    if (publishedNames.Count > 0)
                    {
                        WriteLog("Found the following published names:");
                        foreach (var name in publishedNames)
                        {
                            WriteLog(name);
                        }

                        // Each package is deleted separately. A non-zero pnputil exit sets -1 and
                        // moves on to the next name, while an exception is only logged.
                        foreach (var name in publishedNames)
                        {
                            try
                            {
                                Process pnputil = new Process()
                                {
                                    StartInfo = new ProcessStartInfo()
                                    {
                                        FileName = "pnputil.exe",
                                        Arguments = $"/delete-driver {name} /uninstall /force",
                                        UseShellExecute = false,
                                        RedirectStandardOutput = true,
                                        CreateNoWindow = true
                                    }
                                };
                                pnputil.Start();
                                // Standard output is read to its end before WaitForExit so that
                                // pnputil cannot block on a full output pipe.
                                string output = pnputil.StandardOutput.ReadToEnd();
                                pnputil.WaitForExit();
                                if (pnputil.ExitCode != 0)
                                {
                                    WriteLog($"Failed to delete driver {name}: {pnputil.ExitCode}\n{output}");
                                    returnVal = -1;
                                    continue;
                                }
                                WriteLog($"Deleted driver {name}:\n{output}");
                            }
                            catch (Exception ex)
                            {
                                WriteLog($"Failed to delete driver {name}: {ex.Message}");
                            }
                        }
                    }
                    else
                    {
                        WriteLog("No matching drivers found.");
                        // A driverless install stages no driver, so there is none to remove: as
                        // DPInst's missing drivers on 32-bit, this is no failure.
                        returnVal = 0;
                    }
                }
                else //32 bit driver installation.
                {
                    // Runs DPInst with /U on usbkey.inf in the temp folder, and RunDriverInstaller
                    // extracts that file first. Because uninstall is set, DPInst's missing-drivers
                    // code counts as success there.
                    returnVal = RunDriverInstaller("/U \"" + tempFolderPath + "usbkey.inf\"");
                    if (returnVal != 0)
                    {
                        return returnVal;
                    }
                }

                // The sc results below must not hide a failed driver removal.
                int driverResult = returnVal;
                // Service removal runs only when the service exists. The running state that this
                // call fills in decides whether the service is stopped first.
                if (DoesKLServerExist())
                {
                    // The process objects are taken before the stop so that the code can wait for
                    // both programs to exit after the delete. Either one is null when that program
                    // is not running.
                    Process ppmonProcess = Process.GetProcessesByName("ppmon").FirstOrDefault();
                    Process klserverProcess = Process.GetProcessesByName("klserver").FirstOrDefault();

                    if (isKLServerRunning)
                    {
                        // A failing stop or delete returns sc's exit code at once, so the file
                        // deletes below are skipped.
                        returnVal = RunCMDCommand("/C sc stop KLServer");
                        if (returnVal != 0)
                        {
                            WriteLog("Failure while attempting to remove KLServer: " + returnVal + "\n");
                            MessageBox.Show("Stopping KLServer service failed with Exit Code: " + returnVal, "Uninstall error:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return returnVal;
                        }
                    }
                    returnVal = RunCMDCommand("/C sc delete KLServer");
                    if (returnVal != 0)
                    {
                        MessageBox.Show("Removing KLServer service failed with Exit Code: " + returnVal, "Uninstall error:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return returnVal;
                    }
                    // Waiting for both processes to exit lets their executables be deleted below,
                    // since Windows will not delete a running program's file.
                    klserverProcess?.WaitForExit();
                    ppmonProcess?.WaitForExit();
                }
                returnVal = driverResult;

                // Deletes every file that either layout may have placed, whether or not this
                // machine received it; DeleteFile skips missing files.
                if (is64_bit) //delete the files
                {
                    DeleteFile("DPInst64.exe", systemDirectory + @"Windows\System32\");

                    DeleteFile("ppmon64.exe", systemDirectory + @"Windows\System32\");
                    DeleteFile("nwkl2_64.dll", systemDirectory + @"Windows\System32\");
                    DeleteFile("KL2DLL64.DLL", systemDirectory + @"Windows\System32\");
                    DeleteFile("klserver.exe", systemDirectory + @"Windows\System32\");
                    DeleteFile("tcpipsvr.dat", systemDirectory + @"Windows\System32\");

                    DeleteFile("DPInst.exe", systemDirectory + @"Windows\SYSWOW64\");
                    DeleteFile("ppmon.exe", systemDirectory + @"Windows\SYSWOW64\");
                    DeleteFile("ppmon.dll", systemDirectory + @"Windows\SYSWOW64\");
                    DeleteFile("KL2DLL32.DLL", systemDirectory + @"Windows\SYSWOW64\");
                    DeleteFile("nwkl2_32.dll", systemDirectory + @"Windows\SYSWOW64\");
                    DeleteFile("klserver.exe", systemDirectory + @"Windows\SYSWOW64\");
                    DeleteFile("tcpipsvr.dat", systemDirectory + @"Windows\SYSWOW64\");
                }
                else
                {
                    DeleteFile("DPInst.exe", systemDirectory + @"Windows\System32\");

                    DeleteFile("ppmon.exe", systemDirectory + @"Windows\System32\");
                    DeleteFile("ppmon.dll", systemDirectory + @"Windows\System32\");
                    DeleteFile("nwkl2_32.dll", systemDirectory + @"Windows\System32\");
                    DeleteFile("KL2DLL32.DLL", systemDirectory + @"Windows\System32\");
                    DeleteFile("klserver.exe", systemDirectory + @"Windows\System32\");
                    DeleteFile("tcpipsvr.dat", systemDirectory + @"Windows\System32\");
                }
            }
            catch (Exception e)
            {
                WriteLog("Error occured during uninstallation. Error: " + e.Message + "\n");
                MessageBox.Show("Uninstall Error: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                returnVal = -1;
            }
            return returnVal;
        }

        /// <summary>
        /// Stages the driver files in the temp folder and installs them. On 64-bit and ARM it runs
        /// pnputil /add-driver /Install through cmd and ignores args. On 32-bit it runs the bundled
        /// DPInst.exe with args and maps its exit code. Returns 0 or -1, and on every non-ARM path
        /// the staged files are removed through DeleteDriverFiles.
        /// </summary>
        private static int RunDriverInstaller(String args)
        {
            int result = 0x0;
            if (is64_bit) //different driver installation method for 64-bit systems.
            {
                try
                {
                    // The Windows 8 test runs before the ARM test, so an ARM system whose product
                    // name starts with "Windows 8" gets the Windows 8 files.
                    if (IsWindows8())
                    {
                        WriteLog("Windows 8 detected");
                        LoadFile("Install_C_.Usbkey64_W8.inf", "usbkey64.inf");
                        LoadFile("Install_C_.usbkey64_W8.cat", "usbkey64.cat");
                        LoadFile("Install_C_.USBKey64_W8.sys", "usbkey64.sys");
                    }
                    else if (isARM)
                    {
                        // These target names differ from the other branches only in letter case,
                        // which Windows file names ignore.
                        LoadFile("Install_C_.usbkey64_ARM.Inf", "usbkey64.Inf");
                        LoadFile("Install_C_.usbkey64_ARM.Sys", "usbkey64.Sys");
                        LoadFile("Install_C_.usbkey64_ARM.cat", "usbkey64.cat");
                    }
                    else
                    {
                        LoadFile("Install_C_.usbkey64.inf", "usbkey64.inf");
                        LoadFile("Install_C_.usbkey64.cat", "usbkey64.cat");
                        LoadFile("Install_C_.usbkey64.sys", "usbkey64.sys");
                    }

                    if (isARM) //different driver installation method for ARM systems.
                    {
                        Process pnpDriverInstall = new Process();
                        string infpath = tempFolderPath + "usbkey64.Inf";

                        pnpDriverInstall.StartInfo.FileName = "cmd.exe";
                        pnpDriverInstall.StartInfo.UseShellExecute = false;
                        pnpDriverInstall.StartInfo.RedirectStandardOutput = true;
                        pnpDriverInstall.StartInfo.RedirectStandardError = true;
                        pnpDriverInstall.StartInfo.CreateNoWindow = true;
                        // pnputil is taken from System32 on the system drive, and the INF path is
                        // quoted because the temp path may contain spaces.
                        pnpDriverInstall.StartInfo.Arguments = $"/c { systemDirectory}Windows\\System32\\pnputil.exe /add-driver \"{infpath}\" /Install";
                        pnpDriverInstall.Start();
                        pnpDriverInstall.WaitForExit();
                        // pnputil exit code 259 is accepted as success; the message below gives
                        // its meaning. So is 3010, installed with a reboot required. All other
                        // non-zero codes fail the driver install.
                        if (pnpDriverInstall.ExitCode != 0 && pnpDriverInstall.ExitCode != 259 && pnpDriverInstall.ExitCode != 3010)
                        {
                            Console.WriteLine("Possible error while installing drivers: " + pnpDriverInstall.ExitCode);
                            WriteLog("Possible error while installing drivers: " + pnpDriverInstall.ExitCode);
                            if (!isConsole)
                            {
                                MessageBox.Show("Possible error while installing drivers: " + pnpDriverInstall.ExitCode);
                            }
                            pnpDriverInstall.Dispose();
                            result = -1;
                        }
                        else
                        {
                            if (pnpDriverInstall.ExitCode == 259)
                            {
                                Console.WriteLine("(259): No devices match the supplied driver or the target device is already using a better or newer driver than the driver specified for installation.\n");
                                WriteLog("(259): No devices match the supplied driver or the target device is already using a better or newer driver than the driver specified for installation.\n");
                            }
                            Console.WriteLine("Driver installation success.");
                            WriteLog("PNPUtil exited without failing error code");
                            pnpDriverInstall.Dispose();
                            result = 0;
                        }
                        // Returns here so that the ARM path skips the general 64-bit block below.
                        return result;
                    }

                    Process driverInstall = new Process();
                    string fullpath = tempFolderPath + "usbkey64.Inf";
                    driverInstall.StartInfo.FileName = "cmd.exe";
                    driverInstall.StartInfo.UseShellExecute = false;
                    driverInstall.StartInfo.RedirectStandardOutput = true;
                    driverInstall.StartInfo.RedirectStandardError = true;
                    driverInstall.StartInfo.CreateNoWindow = true;
                    driverInstall.StartInfo.Arguments = $"/c { systemDirectory}Windows\\System32\\pnputil.exe /add-driver \"{fullpath}\" /Install";
                    driverInstall.Start();
                    driverInstall.WaitForExit();
                    // Accepts the same exit codes as the ARM branch: 0, 259 and 3010.
                    if (driverInstall.ExitCode != 0 && driverInstall.ExitCode != 259 && driverInstall.ExitCode != 3010)
					{
                        Console.WriteLine("Possible error while installing drivers: " + driverInstall.ExitCode);
                        WriteLog("Possible error while installing drivers: " + driverInstall.ExitCode);
						if (!isConsole)
						{
							MessageBox.Show("Possible error while installing drivers: " + driverInstall.ExitCode);
						}
                        driverInstall.Dispose();
                        DeleteDriverFiles();
                        result = -1;
                    }
                    else
                    {
						if (driverInstall.ExitCode == 259)
						{
							Console.WriteLine("(259): No devices match the supplied driver or the target device is already using a better or newer driver than the driver specified for installation.\n");
							WriteLog("(259): No devices match the supplied driver or the target device is already using a better or newer driver than the driver specified for installation.\n");
						}
						Console.WriteLine("Driver installation success.");
						WriteLog("PNPUtil exited without failing error code");
						driverInstall.Dispose();
						DeleteDriverFiles();
						result = 0;
					}
                    
                }
                catch (Exception e)
                {
                    // An exception from this branch, for example from the registry read in
                    // IsWindows8, removes the staged files and fails the step.
                    DeleteDriverFiles();
                    WriteLog("Driver installation error; " + e.Message + "\n");
                    Console.WriteLine("Error while attempting to install drivers: " + e.Message);
                    if (!isConsole)
                    {
                        MessageBox.Show("Error while attempting to install drivers: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    result = -1;
                }
            }
            else //32 bit driver installation.
            {
                try
                {
                    // DPInst.exe, its dpinst.xml and the three driver files are staged side by
                    // side in the temp folder, and DPInst is run from there.
                    LoadFile("Install_C_.usbkey.inf", "usbkey.inf");
                    LoadFile("Install_C_.usbkey.cat", "usbkey.cat");
                    LoadFile("Install_C_.usbkey.sys", "usbkey.sys");
                    LoadFile("Install_C_.DPInst.exe", "DPInst.exe");
                    LoadFile("Install_C_.dpinst.xml", "dpinst.xml");

                    Process driverInstall = new Process();
                    driverInstall.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // The path is quoted because the temp folder may contain spaces.
                    driverInstall.StartInfo.FileName = "\"" + tempFolderPath + "DPInst.exe\"";
                    driverInstall.StartInfo.UseShellExecute = false;
                    driverInstall.StartInfo.RedirectStandardOutput = true;
                    driverInstall.StartInfo.RedirectStandardError = true;
                    driverInstall.StartInfo.Arguments = args;
                    if (quiet)
                    {
                        driverInstall.StartInfo.Arguments = args + " /Q";
                    }
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        driverInstall.StartInfo.Verb = "runas";
                    }

                    // A false return means no new process started, and that path cleans up and
                    // fails at once.
                    if (driverInstall.Start())
                    {
                        driverInstall.WaitForExit();
                    }
                    else
                    {
                        Console.WriteLine("Failed to start Driver Installer process");
                        if (!isConsole)
                        {
                            MessageBox.Show("Failed to start Driver Installer process", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        DeleteDriverFiles();
                        result = -1;
                        return result;
                    }

                    // The exit code is cast to uint so that high-bit codes such as 0x80000000,
                    // which are negative as an int, match the constants.
                    switch ((uint)driverInstall.ExitCode)
                    {
                        // The no-device code counts as success and is only logged.
                        case DPINST_ERROR_NO_DEVICE:
                            WriteLog("DPInst.exe exited with exit code " + toHexString((uint)driverInstall.ExitCode) + "\n");
                            DeleteDriverFiles();
                            result = 0;
                            break;
                        case DPINST_UNINSTALL_SUCCESS:
                        case DPINST_SUCCESS:
                            DeleteDriverFiles();
                            result = 0;
                            break;
                        // A pending reboot still counts as success, but the user is told about it.
                        case DPINST_SUCCESS_REBOOTREQUESTED:
                            WriteLog("DPInst.exe reports that a reboot is required to complete installation. Exit code: " + toHexString((uint)driverInstall.ExitCode) + "\n");
                            Console.WriteLine("DPInst.exe reports that a reboot is required to complete installation. Exit code: " + toHexString((uint)driverInstall.ExitCode) + "\n");
                            if (!isConsole)
                            {
                                MessageBox.Show("DPInst.exe reports that a reboot is required to complete installation.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            DeleteDriverFiles();
                            result = 0;
                            break;
                        // Missing drivers count as success only during uninstall, where nothing
                        // may be left to remove.
                        case DPINST_ERROR_MISSING_DRIVERS:
                            if (uninstall)
                            {
                                DeleteDriverFiles();
                                result = 0;
                                break;
                            }
                            WriteLog("DPInst.exe failed with exit code " + toHexString((uint)driverInstall.ExitCode) + "\n");
                            Console.WriteLine("DPInst.exe failed with exit code " + toHexString((uint)driverInstall.ExitCode) + "\n" +
                                                    "Driver installer was unable to find drivers to install.");
                            if (!isConsole)
                            {
                                MessageBox.Show("DPInst.exe failed with exit code " + toHexString((uint)driverInstall.ExitCode) + "\n" +
                                                    "Driver installer was unable to find drivers to install.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            DeleteDriverFiles();
                            result = -1;
                            break;
                        case DPINST_ERROR_DRIVER_PRESENT_NO_INSTALL:
                            WriteLog("DPInst.exe failed with exit code " + toHexString((uint)driverInstall.ExitCode) + "\n");
                            Console.WriteLine("DPInst.exe failed with exit code " + toHexString((uint)driverInstall.ExitCode) + "\n" +
                                                    "Driver installation failed.");
                            if (!isConsole)
                            {
                                MessageBox.Show("DPInst.exe failed with exit code " + toHexString((uint)driverInstall.ExitCode) + "\n" +
                                                    "Driver installation failed.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            DeleteDriverFiles();
                            result = -1;
                            break;
                        // Any other code, including the already-installed and file-permission
                        // values, is reported in hex and fails the step.
                        default:
                            WriteLog("DPInst.exe failed with exit code " + toHexString((uint)driverInstall.ExitCode) + "\n");
                            Console.WriteLine("DPInst.exe failed with exit code " + toHexString((uint)driverInstall.ExitCode));
                            if (!isConsole)
                            {
                                MessageBox.Show("DPInst.exe failed with exit code " + toHexString((uint)driverInstall.ExitCode), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            DeleteDriverFiles();
                            result = -1;
                            break;
                    }
                }
                catch (Exception e)
                {
                    WriteLog("Error while attempting to install drivers: " + e.Message);
                    Console.WriteLine("Error while attempting to install drivers: " + e.Message);
                    if (!isConsole)
                    {
                        MessageBox.Show("Error while attempting to install drivers: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    DeleteDriverFiles();
                    result = -1;
                }
            }
            return result;
        }

        /// <summary>
        /// Extracts the 32-bit library and monitor files, plus the 64-bit ones on 64-bit Windows,
        /// copies them into the system folders and removes the temp copies. The KL2DLL libraries
        /// are copied every time, but the ppmon files only when no KLServer service is installed.
        /// Returns 0, or -1 after cleanup when a copy throws.
        /// </summary>
        private static int DoLocalInstall()
        {
            try
            {
                LoadFile("Install_C_.KL2DLL32.DLL", "KL2DLL32.DLL");
                LoadFile("Install_C_.ppmon.dll", "ppmon.dll");
                LoadFile("Install_C_.ppmon.exe", "ppmon.exe");
                // On 32-bit Windows every file goes to System32. On 64-bit Windows, 64-bit files
                // go to System32 and 32-bit files go to SYSWOW64, the folder Windows gives to
                // 32-bit programs there.
                if (!is64_bit)
                {
                    CopyFile("KL2DLL32.DLL", systemDirectory + @"Windows\System32\");
                    // ppmon files are copied only while no KLServer service exists, and this call
                    // also refreshes isKLServerRunning as a side effect.
                    if (!DoesKLServerExist())
                    {
                        CopyFile("ppmon.exe", systemDirectory + @"Windows\System32\");
                        CopyFile("ppmon.dll", systemDirectory + @"Windows\System32\");
                    }
                    DeleteFile("KL2DLL32.DLL", tempFolderPath);
                    DeleteFile("ppmon.dll", tempFolderPath);
                    DeleteFile("ppmon.exe", tempFolderPath);
                }
                else
                {
                    LoadFile("Install_C_.KL2DLL64.DLL", "KL2DLL64.DLL");
                    LoadFile("Install_C_.ppmon64.exe", "ppmon64.exe");
                    CopyFile("KL2DLL64.DLL", systemDirectory + @"Windows\System32\");
                    if (!DoesKLServerExist())
                    {
                        CopyFile("ppmon64.exe", systemDirectory + @"Windows\System32\");
                        CopyFile("ppmon.exe", systemDirectory + @"Windows\SYSWOW64\");
                        CopyFile("ppmon.dll", systemDirectory + @"Windows\SYSWOW64\");
                    }

                    CopyFile("KL2DLL32.DLL", systemDirectory + @"Windows\SYSWOW64\");

                    DeleteFile("KL2DLL32.DLL", tempFolderPath);
                    DeleteFile("ppmon.dll", tempFolderPath);
                    DeleteFile("ppmon.exe", tempFolderPath);

                    DeleteFile("KL2DLL64.DLL", tempFolderPath);
                    DeleteFile("ppmon64.exe", tempFolderPath);
                }
                return 0;
            }
            catch (Exception e)
            {
                DeleteFile("KL2DLL32.DLL", tempFolderPath);
                DeleteFile("ppmon.dll", tempFolderPath);
                DeleteFile("ppmon.exe", tempFolderPath);

                DeleteFile("KL2DLL64.DLL", tempFolderPath);
                DeleteFile("ppmon64.exe", tempFolderPath);

                MessageBox.Show("Unable to load files." + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }

        /// <summary>
        /// Runs the client install first and returns -1 if it fails. It then extracts klserver.exe
        /// and, when no KLServer service exists, copies it and registers an auto-start service with
        /// sc create; an existing service is left unchanged and the user is asked to uninstall
        /// first. The service is then started unless it was found running, and the temp copy is
        /// deleted on every return path.
        /// </summary>
        private static int DoServerInstall()
        {
            //Do client side, then server installation
            int returnValue = DoClientInstall();
            if (returnValue != 0)
            {
                return -1;
            }

            //we should have client files created now.
            try
            {
                LoadFile("Install_C_.klserver.exe", "klserver.exe");
                if (!is64_bit)
                {
                    if (!DoesKLServerExist())
                    {
                        CopyFile("klserver.exe", systemDirectory + @"Windows\System32\");
                        // sc expects a space after each "name=" token, hence "binpath= " and
                        // "start= ".
                        returnValue = RunCMDCommand("/C sc create KLServer binpath= " + systemDirectory + "Windows\\System32\\klserver.exe start= auto DisplayName= \"KLServer\"");
                        if (returnValue != 0)
                        {
                            WriteLog("KLServer service creation failed with code: " + returnValue + "\n");
                            MessageBox.Show("KLServer service creation failed with code: " + returnValue, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            DeleteFile("klserver.exe", tempFolderPath);
                            return -1;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please perform uninstall before reinstalling server. Server will not be updated.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    // The flag comes from the DoesKLServerExist call above. When that call found
                    // no service, the flag keeps its earlier value, false unless a previous lookup
                    // found the service running, so a newly created service gets started here.
                    if (!isKLServerRunning)
                    {
                        returnValue = RunCMDCommand("/C sc start KLServer");
                        if (returnValue != 0)
                        {
							WriteLog("KLServer service creation failed with code: " + returnValue + "\n");
							MessageBox.Show("KLServer service start failed with code: " + returnValue, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            DeleteFile("klserver.exe", tempFolderPath);
                            return -1;
                        }
                    } 
                    DeleteFile("klserver.exe", tempFolderPath);
                }
                else
                {

                    if (!DoesKLServerExist())
                    {
                        // On 64-bit Windows the single klserver.exe is placed in SysWOW64, and the
                        // service points there.
                        CopyFile("klserver.exe", systemDirectory + @"Windows\SysWOW64\");
                        returnValue = RunCMDCommand("/C sc create KLServer binpath= " + systemDirectory + "Windows\\SysWOW64\\klserver.exe start= auto DisplayName= \"KLServer\"");
                        if (returnValue != 0)
                        {
                            MessageBox.Show("KLServer service creation failed with code: ", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            DeleteFile("klserver.exe", tempFolderPath);
                            return -1;
                        }
                    }
                    else if (!quiet)
                    {
                        MessageBox.Show("Please perform uninstall before reinstalling server. Server will not be updated.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    if (!isKLServerRunning) //only set to start if not already running
                    {
                        returnValue = RunCMDCommand("/C sc start KLServer");
                        if (returnValue != 0)
                        {
                            WriteLog("Error occured while setting up server. Error: " + returnValue + "\n");
							MessageBox.Show("KLServer service start failed with code: " + returnValue, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            DeleteFile("klserver.exe", tempFolderPath);
                            return -1;
                        }

                    }
                    DeleteFile("klserver.exe", tempFolderPath);
                }
                return 0;
            }
            catch (Exception e)
            {
                DeleteFile("klserver.exe", tempFolderPath);
                WriteLog("Server install failed. " + e.Message + "\n");
                MessageBox.Show("Server install failed: " + e.Message, "Error", MessageBoxButtons.OK);
                return -1;
            }
        }

        /// <summary>
        /// Runs the local install, then adds the nwkl2 network library and writes tcpipsvr.dat
        /// naming the server. The file holds IPAddress as text when it is set, otherwise
        /// servername, otherwise nothing. For example "/C myhost" writes "myhost", while "/C"
        /// followed by another switch writes an empty file. On 64-bit Windows the library and the
        /// file go into both System32 and SYSWOW64.
        /// </summary>
        private static int DoClientInstall()
        {
            int returnValue = DoLocalInstall();
            if (returnValue != 0)
            {
                return -1;
            }
            try //copy network file and create tcpipsvr file
            {
                LoadFile("Install_C_.nwkl2_32.dll", "nwkl2_32.dll");
                if (!is64_bit)
                {
                    CopyFile("nwkl2_32.dll", systemDirectory + @"Windows\System32\");
                    DeleteFile("nwkl2_32.dll", tempFolderPath);
                }
                else //64 bit system
                {
                    LoadFile("Install_C_.nwkl2_64.dll", "nwkl2_64.dll");
                    CopyFile("nwkl2_64.dll", systemDirectory + @"Windows\System32\");
                    CopyFile("nwkl2_32.dll", systemDirectory + @"Windows\SYSWOW64\");
                    //delete nwkl2_64 when done
                    DeleteFile("nwkl2_64.dll", tempFolderPath);
                    DeleteFile("nwkl2_32.dll", tempFolderPath);
                }

            }
            catch (Exception e)
            {
                // Cleanup deletes both library names, and DeleteFile skips whichever one was never
                // extracted.
                DeleteFile("nwkl2_64.dll", tempFolderPath);
                DeleteFile("nwkl2_32.dll", tempFolderPath);
                WriteLog("Client install file error: " + e.Message + "\n");
                MessageBox.Show("Client Install File error: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
            try
            {
                // Only one source is used, because each branch returns right after writing. The
                // parsed address is written in its ToString form.
                if (IPAddress != null)
                {
                    CreateAndUpdateFile("tcpipsvr.dat", systemDirectory + @"Windows\System32\", IPAddress.ToString());
                    if (is64_bit)
                    {
                        CreateAndUpdateFile("tcpipsvr.dat", systemDirectory + @"Windows\SYSWOW64\", IPAddress.ToString());
                    }
                    return 0;
                }
                else if (!servername.Equals("")) //non 0 length
                {
                    CreateAndUpdateFile("tcpipsvr.dat", systemDirectory + @"Windows\System32\", servername);
                    if (is64_bit)
                    {
                        CreateAndUpdateFile("tcpipsvr.dat", systemDirectory + @"Windows\SYSWOW64\", servername);
                    }
                    return 0;
                }
                else
                {
                    // An empty file is written rather than none, which replaces any server name a
                    // previous install left there.
                    CreateAndUpdateFile("tcpipsvr.dat", systemDirectory + @"Windows\System32\", "");
                    if (is64_bit)
                    {
                        CreateAndUpdateFile("tcpipsvr.dat", systemDirectory + @"Windows\SYSWOW64\", "");
                    }
                    return 0;
                }
            }
            catch (Exception e)
            {
                WriteLog("TCPIPSVR.DAT file creation error. " + e.Message + "\n");
                MessageBox.Show("Client install TCPIPSVR.DAT error: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }
        
        /// <summary>
        /// Formats the number as upper-case hex with a 0x prefix and no padding, so 0x40000001
        /// gives "0x40000001" and 0x100 gives "0x100".
        /// </summary>
        private static String toHexString(uint num)
        {
            return string.Format("0x{0:X}", num);
        }

        /// <summary>
        /// Removes every driver file that any branch of RunDriverInstaller might stage, for both
        /// bitnesses. Missing files are skipped, but a failed delete throws IOException out of this
        /// method.
        /// </summary>
        private static void DeleteDriverFiles()
        {
            DeleteFile("usbkey64.inf", tempFolderPath);
            DeleteFile("usbkey64.cat", tempFolderPath);
            DeleteFile("usbkey64.sys", tempFolderPath);

            DeleteFile("DPInst64.exe", tempFolderPath);
            DeleteFile("dpinst64.xml", tempFolderPath);

            DeleteFile("usbkey.inf", tempFolderPath);
            DeleteFile("usbkey.cat", tempFolderPath);
            DeleteFile("usbkey.sys", tempFolderPath);

            DeleteFile("DPInst.exe", tempFolderPath);
            DeleteFile("dpinst.xml", tempFolderPath);
        }

        /// <summary>
        /// Reads ProductName from the registry and matches its prefix, so "Windows 8.1" also
        /// matches. A missing key or value throws, and RunDriverInstaller's catch turns that into a
        /// failed driver install.
        /// </summary>
        private static bool IsWindows8()
        {
            return ((string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion")
                .GetValue("ProductName")).StartsWith(@"Windows 8");
        }

        /// <summary>
        /// Appends the text without adding a newline, which is why callers end their messages with
        /// \n. Any write failure is ignored, so logging can never stop an install.
        /// </summary>
        private static void WriteLog(String text)
        {
            try
            {
                File.AppendAllText(logfile, text);
            }
            catch { } //do nothing is not big enough to matter
        }

		/// <summary>
		/// Runs pnputil /enum-drivers and returns the published oemNN.inf name of each package
		/// whose original INF name matches one of targetOriginalNames, ignoring case. For example,
		/// a block containing "Published Name: oem12.inf" and "Original Name: usbkey64.inf" adds
		/// "oem12.inf". A block missing either field is skipped. Any exception is printed and ends
		/// the scan, returning the names found so far.
		/// </summary>
		static List<string> FindOemInfNames(List<string> targetOriginalNames)
		{
			List<string> publishedNames = new List<string>();

			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo.FileName = "pnputil.exe";
			process.StartInfo.Arguments = "/enum-drivers";
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.CreateNoWindow = true;

			try
			{
				process.Start();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();

				// Each driver entry in the output is a block, and blocks are separated by an empty
				// CRLF line.
				string[] driverSections = output.Split(new[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);

				foreach (var section in driverSections)
				{
					string publishedName = "";
					string originalName = "";

					// The published name must be "oem", then digits, then ".inf".
					var publishedMatch = Regex.Match(section, @"Published Name:\s+(?<name>oem\d+\.inf)", RegexOptions.IgnoreCase);
					if (publishedMatch.Success)
					{
						publishedName = publishedMatch.Groups["name"].Value.Trim();
					}

					var originalMatch = Regex.Match(section, @"Original Name:\s+(?<name>.+\.inf)", RegexOptions.IgnoreCase);
					if (originalMatch.Success)
					{
						originalName = originalMatch.Groups["name"].Value.Trim();
					}

					if (!string.IsNullOrEmpty(publishedName) && !string.IsNullOrEmpty(originalName))
					{
						foreach (var target in targetOriginalNames)
						{
							if (string.Equals(originalName, target, StringComparison.OrdinalIgnoreCase))
							{
								publishedNames.Add(publishedName);
								// Stops at the first matching target, so each block adds its name
								// at most once.
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("An error occurred: " + ex.Message);
			}
			return publishedNames;
        }
        #endregion

        #region Getters and Setters
        /// <summary>
        /// These setters write the fields that DoInstall reads, without any checking, so any int
        /// can reach dongleType or installType.
        /// </summary>
        public static void setUninstall(bool setValue)
        {
            uninstall = setValue;
        }
        public static void setDongleType(int setValue)
        {
            dongleType = setValue;
        }
        public static void setInstallType(int setValue)
        {
            installType = setValue;
        }
        public static bool getUninstall()
        {
            return uninstall;
        }
        public static int getDongleType()
        {
            return dongleType;
        }
        public static int getInstallType()
        {
            return installType;
        }
        public static bool getIs64_bit()
        {
            return is64_bit;
        }
       
        /// <summary>
        /// An empty string makes DoClientInstall write an empty tcpipsvr.dat unless IPAddress is
        /// set.
        /// </summary>
        public static void setServerName(String serverName)
        {
            servername = serverName;
        }

        public static String getServerName() 
        {
            return servername;
        } 

        /// <summary>
        /// A non-null address overrides servername when tcpipsvr.dat is written.
        /// </summary>
        public static void setIPAddress(IPAddress ipAddress)
        {
            IPAddress = ipAddress;
        }

        public static IPAddress getIPAddress()
        {
            return IPAddress;
        }
        /// <summary>
        /// Overwrites exitCode; in a GUI run, the value held when the form closes becomes the
        /// process exit code.
        /// </summary>
        public static void setExitCode(int ExitCode)
        {
            exitCode = ExitCode;
        }
        #endregion
    }
}
