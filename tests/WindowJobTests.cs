using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Install.Tests
{
    /// <summary>
    /// The window, built as Main builds it, on the settings Main gives the installer; message boxes
    /// are answered OK and their caption and text recorded, other dialogs are handed to the test.
    /// </summary>
    public class WindowJobTests
    {
        static readonly Type Installer = typeof(mainForm).Assembly.GetType("Install.Installer");
        readonly List<string> messages = new List<string>();

        public WindowJobTests()
        {
            Host.Reset();
            // Main's settings on a 64-bit machine, and a fresh start for the rest.
            string temp = Host.NewFolder();
            // Installer's settings are non-public static fields, so they keep their values across
            // tests unless each one is reset here.
            var settings = new Dictionary<string, object>
            {
                ["systemDirectory"] = "/", ["tempFolderPath"] = temp + "/", ["logfile"] = Path.Combine(temp, "dalroro.log"),
                ["is64_bit"] = true, ["isConsole"] = false, ["uninstall"] = false, ["quiet"] = false,
                ["dongleType"] = 0, ["installType"] = 0, ["servername"] = "", ["IPAddress"] = null, ["exitCode"] = 0,
            };
            foreach (var setting in settings)
                Installer.GetField(setting.Key, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, setting.Value);
            // What the README's start command sets up: the stand-ins on PATH, and C: as "/" in the working folder.
            string path = Path.Combine(Host.Repo, "stubs", "bin");
            // The constructor runs for every test, so the folder is prepended only once instead of
            // PATH growing each time. ':' is the Unix path separator.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(path))
                Environment.SetEnvironmentVariable("PATH", path + ":" + Environment.GetEnvironmentVariable("PATH"));
            // -f with -n replaces a link left by an earlier test instead of creating a new one
            // inside the folder it points to.
            Process.Start("ln", "-sfn / C:").WaitForExit();
        }

        static int ExitCode => (int)Installer.GetField("exitCode", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Searches nested controls too. Single fails the test if the name is missing or not
        /// unique.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        static void Click(Form form, string name) => Find<Button>(form, name).PerformClick();

        /// <summary>
        /// Ticking a radio button unticks the others in its group and raises CheckedChanged, as a
        /// click would.
        /// </summary>
        static void Check(Form form, string name) => Find<RadioButton>(form, name).Checked = true;

        static string ServerLabel(Form form) => Find<Label>(form, "ip_label").Text;

        /// <summary>Fills the Server Selection dialog and presses OK.</summary>
        static Action<Form> Select(string name, params string[] address) => dialog =>
        {
            Find<TextBox>(dialog, "servernameTextBox").Text = name;
            // The address must hold four entries, one per box.
            for (int i = 0; i < 4; i++) Find<TextBox>(dialog, "IPBox" + (i + 1)).Text = address[i];
            Click(dialog, "selectServerOKButton");
        };

        /// <summary>Opens the main window and runs the steps on it, on a thread of its own with a message loop.</summary>
        void OnWindow(Action<mainForm> steps, params Action<Form>[] dialogs)
        {
            // Holds the first failure on the window thread, which is rethrown on the test thread
            // at the end.
            Exception failure = null;
            var thread = new Thread(() =>
            {
                var answered = new Queue<Action<Form>>(dialogs);
                Form top = null;
                // Polls every 50 ms for the topmost visible modal form. top remembers the form
                // being answered so that it is not answered twice.
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    var shown = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (shown == null || shown == top) return;
                    top = shown;
                    // Answered from the message loop, not from the tick: Mono does not tick a timer
                    // again while its Tick runs, and an answer may open another message box.
                    shown.BeginInvoke((Action)(() =>
                    {
                        // Message boxes are recognised by Mono's type name and read from its
                        // private field, then recorded and closed. Every other dialog takes the
                        // next queued answer, and running out of answers counts as a failure.
                        bool messageBox = shown.GetType().Name == "MessageBoxForm";
                        try
                        {
                            if (messageBox)
                                messages.Add(shown.Text + ": " + shown.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shown));
                            else
                                answered.Dequeue()(shown);
                        }
                        catch (Exception ex) { failure = failure ?? ex; }
                        // A failed dialog is closed too, so ShowDialog returns and the thread can
                        // end instead of timing out.
                        if (shown.Visible && (failure != null || messageBox)) shown.Close();
                        // Cleared once the form closes, because the Server Selection dialog is one
                        // reused object. A second showing must still be answered, and so must the
                        // same dialog after a message box over it closes.
                        if (!shown.Visible) top = null;
                    }));
                };
                timer.Start();
                var window = new mainForm();
                try
                {
                    window.Show();
                    Application.DoEvents();
                    steps(window);
                }
                catch (Exception ex) { failure = failure ?? ex; }
                window.Dispose();
                Application.DoEvents();
                timer.Dispose();
            });
            // Windows Forms needs a single-threaded apartment. As a background thread, a hung
            // window cannot keep the test process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(1)), "the window did not finish");
            if (failure != null) throw new Exception("on the window: " + failure.Message, failure);
        }

        [Fact]
        public void MainWindowOpensWithItsChoices()
        {
            OnWindow(window =>
            {
                Assert.Equal("DALRORO Security Key Installation", window.Text);
                Assert.NotNull(window.Icon);
                Assert.NotNull(Find<PictureBox>(window, "pictureBox1").Image);
                foreach (var name in new[] { "driverless", "driver", "standalone", "client", "server", "uninstallCheck", "Install", "ExitButton", "button1", "Help" })
                    Assert.True(Find<Control>(window, name).Visible, name);
                // The Set Server button stays hidden until Client is ticked.
                Assert.False(Find<Button>(window, "SetServerButton").Visible);
            });
        }

        [Fact]
        public void HelpButtonsShowTheTypesAndTheOptions()
        {
            OnWindow(window =>
            {
                Click(window, "Help");
                Click(window, "button1");
            });

            Assert.Equal(2, messages.Count);
            Assert.StartsWith("Help Information: STANDALONE", messages[0]);
            Assert.Contains("CLIENT", messages[0]);
            Assert.StartsWith("Help Information: DONGLE INSTALLATION UTILITY", messages[1]);
            Assert.Contains("/U - Uninstall", messages[1]);
        }

        [Theory]
        [InlineData("10.0.0.7", null, "10.0.0.7")]
        [InlineData(null, "keyserver", "keyserver")]
        [InlineData(null, null, "Not specified")]
        public void ChoosingClientShowsTheSavedServerAndDisablesTheDongleChoices(string inSystem32, string inSysWow64, string shown)
        {
            // The System32 file wins. SysWOW64 is read only when System32 has no file, and with
            // neither file the label reads Not specified.
            if (inSystem32 != null) File.WriteAllText(Host.System32 + "tcpipsvr.dat", inSystem32);
            if (inSysWow64 != null) File.WriteAllText(Host.SysWow64 + "tcpipsvr.dat", inSysWow64);

            OnWindow(window =>
            {
                Check(window, "client");
                Assert.True(Find<Button>(window, "SetServerButton").Visible);
                Assert.Equal("Currently selected server: " + shown, ServerLabel(window));
                Assert.False(Find<RadioButton>(window, "driver").Enabled);
                Assert.False(Find<RadioButton>(window, "driverless").Enabled);

                Check(window, "standalone");
                Assert.True(Find<RadioButton>(window, "driver").Enabled);
            });
        }

        [Fact]
        public void ServerSelectionRefusesABadBoxAndStaysOpen()
        {
            string[] after = null;
            // Each rejected entry shows an error box and leaves the dialog open, so the next
            // queued answer goes to the same dialog: 300 is out of range and ab does not parse.
            // The final all-zero address with no name sets no server.
            OnWindow(window =>
            {
                Check(window, "client");
                Click(window, "SetServerButton");
                Assert.Equal("Currently selected server: Not specified", ServerLabel(window));
            },
            Select("", "10", "300", "0", "7"),
            Select("", "10", "0", "ab", "7"),
            dialog =>
            {
                after = Enumerable.Range(1, 4).Select(i => Find<TextBox>(dialog, "IPBox" + i).Text).ToArray();
                Select("", "0", "0", "0", "0")(dialog);
            });

            Assert.Equal(new[] { "Error: IP address values must be between 0 and 255", "Error: Unable to parse number for IP Address." }, messages);
            // The box that failed to parse reads 0 when the dialog comes back, while the others
            // keep the last entry.
            Assert.Equal(new[] { "10", "0", "0", "7" }, after);
        }

        [Fact]
        public void ServerSelectionSetsTheServerAddressAheadOfName()
        {
            string instructions = null;
            OnWindow(window =>
            {
                Check(window, "client");
                Click(window, "SetServerButton");
                Assert.Equal("Currently selected server: 10.0.0.7", ServerLabel(window));
                Click(window, "SetServerButton");
                Assert.Equal("Currently selected server: keyserver", ServerLabel(window));
                Click(window, "SetServerButton");
                Assert.Equal("Currently selected server: 10.0.0.7", ServerLabel(window));
            },
            dialog =>
            {
                instructions = Find<Label>(dialog, "Instructions_Label").Text;
                Select("keyserver", "10", "0", "0", "7")(dialog);
            },
            Select("keyserver", "0", "0", "0", "0"),
            Select("", "010", "+0", " 0", "7"));

            Assert.Empty(messages);
            Assert.Contains("OR by its IP address", instructions);
        }

        [Theory]
        [InlineData("standalone", null, "Error: No Dongle Type selected. Please make a selection.")]
        [InlineData(null, "driverless", "Error: No Installation Type selected. Please make a selection")]
        public void BeginInstallWithoutAChoiceShowsItsErrorAndStays(string installType, string dongleType, string error)
        {
            // Standalone without a dongle, and a dongle without an install type, each show only
            // their own error. The window stays open and nothing is copied.
            OnWindow(window =>
            {
                if (installType != null) Check(window, installType);
                if (dongleType != null) Check(window, dongleType);
                Click(window, "Install");
                Assert.True(window.Visible);
            });

            Assert.Equal(new[] { error }, messages);
            Assert.Empty(Host.Files(Host.System32));
        }

        [Fact]
        public void ClientInstallWritesTheSelectedServerAndCloses()
        {
            OnWindow(window =>
            {
                Check(window, "client");
                Click(window, "SetServerButton");
                Click(window, "Install");
                Assert.False(window.Visible);
            },
            Select("", "10", "0", "0", "7"));

            // Messages are recorded as caption, colon, text. A client install closes the window
            // and leaves the exit code at 0.
            Assert.Equal(new[] { "Success: Installation Successful!" }, messages);
            Assert.Equal("10.0.0.7", File.ReadAllText(Host.System32 + "tcpipsvr.dat"));
            Assert.Contains("nwkl2_64.dll", Host.Files(Host.System32));
            Assert.Equal(0, ExitCode);
        }

        [Fact]
        public void UninstallTickedDisablesTheTypesAndBeginInstallUninstalls()
        {
            // A server install with a driver gives the uninstall a driver, a service and files to
            // remove.
            Host.Run("/Q /S /D");

            OnWindow(window =>
            {
                Find<CheckBox>(window, "uninstallCheck").Checked = true;
                foreach (var name in new[] { "driverless", "driver", "standalone", "client", "server" })
                    Assert.False(Find<RadioButton>(window, name).Enabled, name);
                Click(window, "Install");
            });

            Assert.Equal(new[] { "Success: Uninstall Successful!" }, messages);
            Assert.Empty(Host.Drivers());
            Assert.False(File.Exists(Host.KLServer));
            Assert.Empty(Host.Files(Host.SysWow64));
            Assert.Equal(0, ExitCode);
        }

        [Fact]
        public void StartedWithoutArgumentsTheWindowOpensAndExitEndsTheProgramWithCode1()
        {
            // Runs the real program through the repository's run script and drives its window with
            // xdotool.
            using (var program = Process.Start(new ProcessStartInfo(Path.Combine(Host.Repo, "run")) { UseShellExecute = false }))
            {
                Xdotool("search --sync --onlyvisible --name \"^DALRORO Security Key Installation$\"");
                // Only the first window id is used when several windows match.
                string exitButton = Xdotool("search --sync --onlyvisible --name ^Exit$").Split('\n')[0];
                Xdotool($"mousemove --window {exitButton} 10 10 click 1");

                // Exit code 1 from the Exit button must reach both the process and the log.
                Assert.True(program.WaitForExit(30000), "the program did not end");
                Assert.Equal(1, program.ExitCode);
            }
            Assert.Contains("Installer finishing with exit code: 1", File.ReadAllText(Host.Log));
        }

        static string Xdotool(string args)
        {
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output;
            }
        }
    }
}
