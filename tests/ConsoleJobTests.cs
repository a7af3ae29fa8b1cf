using System.IO;
using Xunit;

namespace Install.Tests
{
    /// <summary>The console installer, run as a user runs it: the README's start command with arguments.</summary>
    public class ConsoleJobTests
    {
        /// <summary>
        /// What a standalone install leaves in System32 and SysWOW64. Assert.Equal compares the
        /// lists in this order.
        /// </summary>
        static readonly string[] LocalSystem32 = { "KL2DLL64.DLL", "ppmon64.exe" };
        static readonly string[] LocalSysWow64 = { "KL2DLL32.DLL", "ppmon.dll", "ppmon.exe" };

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from a reset host.
        /// </summary>
        public ConsoleJobTests() => Host.Reset();

        [Fact]
        public void HelpPrintsTheOptionsAndTheLogHoldsOnlyThisRun()
        {
            // An earlier run with /A, so the log checks below show that each run overwrites the
            // log rather than appending to it.
            Host.Run("/A");
            var (exit, output) = Host.Run("/?");

            Assert.Equal(0, exit);
            Assert.Contains("/C - Perform 'client' installation", output);
            Assert.Contains("/U - Uninstall - delete previously installed files.", output);
            string log = File.ReadAllText(Host.Log);
            Assert.Contains("System Directory: /\n", log);
            Assert.Contains("Temp Directory: ", log);
            Assert.Contains("Arguments: /?\n", log);
            Assert.DoesNotContain("Arguments: /A", log);
        }

        [Fact]
        public void InstallWithoutADongleTypeIsRefused()
        {
            // An install type alone is refused with exit code 2 before anything is copied.
            var (exit, output) = Host.Run("/A");

            Assert.Equal(2, exit);
            Assert.Contains("No Dongle Type selected. Aborting installation.", output);
            Assert.Empty(Host.Files(Host.System32));
        }

        [Fact]
        public void QuietStandaloneInstallCopiesTheLocalFilesOnly()
        {
            // /Q suppresses the success message, and a driverless dongle stages no driver.
            var (exit, output) = Host.Run("/Q /A /F");

            Assert.Equal(0, exit);
            Assert.DoesNotContain("Installation successful!", output);
            Assert.Equal(LocalSystem32, Host.Files(Host.System32));
            Assert.Equal(LocalSysWow64, Host.Files(Host.SysWow64));
            Assert.Equal(Host.Dongle("KL2DLL64.DLL"), File.ReadAllText(Host.System32 + "KL2DLL64.DLL"));
            Assert.Empty(Host.Drivers());
        }

        /// <summary>
        /// The staged driver keeps the name usbkey64.inf, while its contents come from the set
        /// matching the machine. Windows 8.1 on AMD64 takes Usbkey64_W8.inf, and ARM64 takes
        /// usbkey64_ARM.Inf. The last two cases give no /A and still get the standalone files.
        /// </summary>
        [Theory]
        [InlineData("/Q /A /D", "Windows 10 Pro", "AMD64", "usbkey64.inf")]
        [InlineData("/Q /B", "Windows 8.1 Pro", "AMD64", "Usbkey64_W8.inf")]
        [InlineData("/Q /D", "Windows 10 Pro", "ARM64", "usbkey64_ARM.Inf")]
        public void DriverDongleStagesTheDriverSetOfTheMachineThenTheLocalFiles(string args, string productName, string architecture, string driverSet)
        {
            var (exit, _) = Host.Run(args, productName, architecture);

            Assert.Equal(0, exit);
            var driver = Assert.Single(Host.Drivers());
            Assert.Equal("usbkey64.inf", driver.Original);
            Assert.Equal(Host.Dongle(driverSet), driver.Text);
            Assert.Equal(LocalSystem32, Host.Files(Host.System32));
        }

        [Fact]
        public void FailedDriverStagingGivesExit3AndSkipsTheFiles()
        {
            // A plain file where the DriverStore folder belongs makes staging fail. The driver is
            // staged before the files, so exit code 3 comes with the library never copied.
            File.WriteAllText(Host.System32 + "DriverStore", "not a folder: pnputil can't stage into it");

            var (exit, output) = Host.Run("/Q /A /D");

            Assert.Equal(3, exit);
            Assert.Contains("Error during driver installation.", output);
            Assert.False(File.Exists(Host.System32 + "KL2DLL64.DLL"));
        }

        /// <summary>
        /// The word after /C is the server, written unchanged to both tcpipsvr.dat files. /C alone
        /// writes both files empty.
        /// </summary>
        [Theory]
        [InlineData("/C 10.0.0.7", "10.0.0.7")]
        [InlineData("/C keyserver /F", "keyserver")]
        [InlineData("/C", "")]
        public void ClientInstallAddsTheNetworkLibrariesAndTheServerSetting(string args, string server)
        {
            var (exit, output) = Host.Run(args);

            Assert.Equal(0, exit);
            Assert.Contains("Installation successful!", output);
            Assert.Contains("nwkl2_64.dll", Host.Files(Host.System32));
            Assert.Contains("nwkl2_32.dll", Host.Files(Host.SysWow64));
            Assert.Equal(server, File.ReadAllText(Host.System32 + "tcpipsvr.dat"));
            Assert.Equal(server, File.ReadAllText(Host.SysWow64 + "tcpipsvr.dat"));
        }

        [Fact]
        public void ServerInstallCreatesAndStartsKLServer()
        {
            // A server install must leave the service running and set to start automatically.
            var (exit, output) = Host.Run("/Q /S /F");

            Assert.Equal(0, exit);
            Assert.Contains("klserver.exe", Host.Files(Host.SysWow64));
            Assert.Contains("nwkl2_64.dll", Host.Files(Host.System32));
            var service = File.ReadAllLines(Host.KLServer);
            Assert.Equal("RUNNING", service[0]);
            Assert.Contains("start= auto", service);
        }

        [Fact]
        public void ReinstallReplacesTheLibrariesButLeavesPpmonToAnExistingService()
        {
            // The server install registers the service. Removing ppmon64.exe then shows whether
            // the next install copies it again.
            Host.Run("/Q /S /F");
            File.Delete(Host.System32 + "ppmon64.exe");
            File.WriteAllText(Host.System32 + "KL2DLL64.DLL", "an older library");

            var (exit, _) = Host.Run("/Q /A /F");

            Assert.Equal(0, exit);
            Assert.Equal(Host.Dongle("KL2DLL64.DLL"), File.ReadAllText(Host.System32 + "KL2DLL64.DLL"));
            Assert.False(File.Exists(Host.System32 + "ppmon64.exe"));
        }

        /// <summary>
        /// Uninstall must remove the driver staged on either architecture, as well as the service
        /// and every copied file.
        /// </summary>
        [Theory]
        [InlineData("AMD64")]
        [InlineData("ARM64")]
        public void UninstallRemovesTheDriverTheServiceAndTheFiles(string architecture)
        {
            Host.Run("/Q /S /D", architecture: architecture);
            Assert.Single(Host.Drivers());

            var (exit, _) = Host.Run("/Q /U", architecture: architecture);

            Assert.Equal(0, exit);
            Assert.Empty(Host.Drivers());
            Assert.False(File.Exists(Host.KLServer));
            Assert.Empty(Host.Files(Host.System32));
            Assert.Empty(Host.Files(Host.SysWow64));
        }

        [Fact]
        public void UninstallAfterADriverlessInstallSucceedsAndRemovesTheRest()
        {
            Host.Run("/Q /S /F");

            // Without /Q the success message is printed. A driverless install left no driver, and
            // uninstall must not fail for lack of one.
            var (exit, output) = Host.Run("/U");

            Assert.Equal(0, exit);
            Assert.Contains("Uninstall successful!", output);
            Assert.False(File.Exists(Host.KLServer));
            Assert.Empty(Host.Files(Host.SysWow64));
        }
    }
}
