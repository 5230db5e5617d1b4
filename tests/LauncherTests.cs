/*
 * Tests the launcher both as a running program and in-process. RunLauncher copies Launcher.exe
 * into a fresh temp folder, writes ini.utf8 there and runs it under mono with file arguments.
 * OpenForm builds a Form1 in that folder, and the tests drive its private handlers by reflection.
 * The first program in every ini.utf8 is a shell script that appends each path it is given to
 * opened.txt, so Opened shows which files were opened and in what order. Dispose restores the
 * working directory and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Transmitter.Tests {
    /// <summary>
    /// Joins the Windows collection, so its windows are made only after RunningTransmitter has
    /// started the shared program, and these tests run one after another with MainFormTests.
    /// </summary>
    [Collection("Windows")]
    public class LauncherTests : IDisposable {
        /// <summary>
        /// The [FormClosing] block: key TAB value, CR LF between lines, none after the last. Tests
        /// change one value with Replace. IntervalComboBox and ExeComboBox count from 1: 1 picks
        /// msec and the first program, 2 sec and the second program, 3 min.
        /// </summary>
        const string Settings = "Left\t5\r\nTop\t6\r\nWidth\t400\r\nOnTop\tTrue\r\nDefault\tFalse\r\nSort\tTrue\r\nProgress\tFalse\r\nForm2Left\t0\r\nForm2Top\t0\r\nIntervalComboBox\t1\r\nExeComboBox\t1\r\nInterval\t200";
        readonly string dir, oldDir, opener;

        public LauncherTests() {
            // A GUID-named folder under the temp path keeps each test's files apart.
            dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            oldDir = Directory.GetCurrentDirectory();
            // The program that ini.utf8 lists: it records each file it is asked to open.
            opener = Path.Combine(dir, "opener.sh");
            // The script writes its first argument to opened.txt beside itself; >> appends, so the
            // file lists the opens in order.
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> \"$(dirname \"$0\")/opened.txt\"\n");
            // WaitForExit makes sure the script is executable before any test starts it.
            Process.Start("chmod", "+x " + opener).WaitForExit();
        }

        public void Dispose() {
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The header parameter lets a test pass the older "[Paths]" name. The tab remark after the
        /// script's path must not become part of the program's path.
        /// </summary>
        string Ini(string settings, string header = "[Path]") {
            return "BackColor\t10, 20, 30\r\n" + header + "\r\n" + opener + "\t// records\r\n/bin/second\r\n[FormClosing]\r\n" + settings;
        }

        string[] Opened(int count) {
            string path = Path.Combine(dir, "opened.txt");
            // Polls up to 100 times at 50 ms, about 5 s, until opened.txt has at least count
            // lines. The extra 300 ms lets an unwanted later open show up before the lines are
            // read. No file gives an empty array.
            for (int i = 0; i < 100 && (!File.Exists(path) || File.ReadAllLines(path).Length < count); i++) Thread.Sleep(50);
            Thread.Sleep(300);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        /// <summary>Runs Launcher.exe from a copy of its folder, as a user starts it.</summary>
        string RunLauncher(string ini, params string[] args) {
            string here = Path.GetDirectoryName(typeof(Form1).Assembly.Location);
            // Copies Launcher.exe, the files whose names start with it, and the System.*.dll
            // files, so the copy runs from its own folder beside ini.utf8.
            foreach (var file in Directory.GetFiles(here, "Launcher.exe*").Concat(Directory.GetFiles(here, "System.*.dll"))) {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(dir, "ini.utf8"), ini);
            // Each argument is quoted so a name with spaces stays one argument. The working
            // directory is the temp folder, where the launcher finds ini.utf8.
            var run = Process.Start(new ProcessStartInfo("mono", "Launcher.exe " + string.Join(" ", args.Select(a => "\"" + a + "\""))) { WorkingDirectory = dir, UseShellExecute = false });
            // The launcher must close by itself once its files are opened. If it still runs after
            // 30 s, it is killed and the test fails. The returned text is ini.utf8 as the launcher
            // left it.
            if (!run.WaitForExit(30000)) {
                run.Kill();
                Assert.True(false, "the window did not close");
            }
            return File.ReadAllText(Path.Combine(dir, "ini.utf8"));
        }

        Form1 OpenForm(string ini) {
            File.WriteAllText(Path.Combine(dir, "ini.utf8"), ini);
            // ini.utf8 is read from the working directory, so the folder is set before Form1 is
            // made. The form is not shown, so the two readers are called here in this order.
            Directory.SetCurrentDirectory(dir);
            var form = new Form1();
            form.ReadConfig();
            form.ReadWindowConfig();
            return form;
        }

        static T Get<T>(object owner, string name) {
            // Reads a private instance field by name. A wrong name makes GetField return null and
            // the call throw.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static void Call(Form1 form, string name, params object[] args) {
            typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        static void Drop(Form1 form, params string[] files) {
            // Calls Form1_DragDrop directly with a FileDrop payload, as a real drop would. It
            // returns only after the whole batch, so a test that must act meanwhile runs it on
            // another thread.
            Call(form, "Form1_DragDrop", form, new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        [Fact]
        public void FilesOnTheCommandLineAreOpenedInNaturalOrderOnceEachAndTheWindowClosesWithoutSaving() {
            // With the progress box shown, its closing must leave the window free to close.
            string ini = Ini(Settings.Replace("Progress\tFalse", "Progress\tTrue"));

            // a10.txt is given twice but must open once, after a2.txt. ini.utf8 must come back
            // byte for byte, since no setting changed.
            string after = RunLauncher(ini, "a10.txt", "a2.txt", "a10.txt");

            Assert.Equal(new[] { "a2.txt", "a10.txt" }, Opened(2));
            Assert.Equal(ini, after);
        }

        [Fact]
        public void AnOldPathsHeaderIsRenamedAndItsProgramsRead() {
            // With the old header, the programs are still read, and the file is written back under
            // "[Path]".
            string after = RunLauncher(Ini(Settings, "[Paths]"), "only.txt");

            Assert.Equal(new[] { "only.txt" }, Opened(1));
            Assert.Contains("\r\n[Path]\r\n", after);
            Assert.DoesNotContain("[Paths]", after);
        }

        [Fact]
        public void AFileWithoutFormClosingClosesTheWindow() {
            // No [FormClosing] section and no files: the launcher still closes by itself and
            // leaves the file as it was.
            string ini = "BackColor\t10, 20, 30\r\n[Path]\r\n" + opener + "\r\n";

            Assert.Equal(ini, RunLauncher(ini));
        }

        [Fact]
        public void DroppedFilesAreOpenedWithTheSelectedProgramInNaturalOrder() {
            var form = OpenForm(Ini(Settings));

            // b10 is dropped before b9, but 9 is less than 10 by value, so b9 opens first, unlike
            // plain string order.
            Drop(form, Path.Combine(dir, "b10"), Path.Combine(dir, "b9"));

            Assert.Equal(new[] { Path.Combine(dir, "b9"), Path.Combine(dir, "b10") }, Opened(2));
        }

        [Fact]
        public void SettingsAreReadAndWrittenBackOnlyWhenTheyChangeKeepingThePathLines() {
            // A blank line and a tab-indented remark between two programs are no programs.
            string ini = Ini(Settings.Replace("IntervalComboBox\t1", "IntervalComboBox\t3").Replace("ExeComboBox\t1", "ExeComboBox\t2").Replace("Interval\t200", "Interval\t7"))
                .Replace("\r\n/bin/second", "\r\n\r\n\t// remark\r\n/bin/second");
            var form = OpenForm(ini);
            // The blank line and the tab-indented remark are left out of the list; ExeComboBox 2
            // selects the second program, and IntervalComboBox 3 selects min.
            Assert.Equal(new object[] { opener, "/bin/second" }, Get<ComboBox>(form, "ExeComboBox").Items.Cast<object>());
            Assert.Equal("/bin/second", Get<ComboBox>(form, "ExeComboBox").SelectedItem);
            Assert.Equal("min", Get<ComboBox>(form, "IntervalComboBox").SelectedItem);
            Assert.Equal(7, Get<NumericUpDown>(form, "IntervalNumericUpDown").Value);
            Assert.Equal(System.Drawing.Color.FromArgb(10, 20, 30), form.BackColor);
            Assert.Equal(new[] { 5, 6, 400 }, new[] { form.Left, form.Top, form.Width });
            Assert.True(form.TopMost);

            var stamp = new DateTime(2000, 1, 1);
            // A fixed write time shows whether closing wrote the file: unchanged settings must
            // leave it untouched.
            File.SetLastWriteTime("ini.utf8", stamp);
            form.Form1_FormClosing(form, null);
            Assert.Equal(stamp, File.GetLastWriteTime("ini.utf8"));

            Get<NumericUpDown>(form, "IntervalNumericUpDown").Value = 9;
            form.Form1_FormClosing(form, null);
            // After one change the file is rewritten. It equals the input except for Interval, so
            // the blank line and remark in [Path] survive.
            Assert.Equal(ini.Replace("Interval\t7", "Interval\t9"), File.ReadAllText("ini.utf8"));
        }

        [Fact]
        public void AChangedFileIsReadAgainKeepingTheSelectedProgram() {
            var form = OpenForm(Ini(Settings.Replace("ExeComboBox\t1", "ExeComboBox\t2")));

            File.WriteAllText("ini.utf8", Ini(Settings).Replace("[Path]\r\n", "[Path]\r\n/bin/new\r\n").Replace("Interval\t200", "Interval\t300"));
            // The watcher's handler is called directly instead of waiting for the file event.
            Call(form, "FileSystemWatcher1_Changed", null, null);

            Assert.Equal(3, Get<ComboBox>(form, "ExeComboBox").Items.Count);
            // /bin/second stays selected although it moved from second to third place and the new
            // file says ExeComboBox 1. Interval, though, is taken from the new file.
            Assert.Equal("/bin/second", Get<ComboBox>(form, "ExeComboBox").SelectedItem);
            Assert.Equal(300, Get<NumericUpDown>(form, "IntervalNumericUpDown").Value);
        }

        [Fact]
        public void NaturalOrderComparesNumbersByValueFullWidthDigitsToo() {
            var names = new[] { "b", "a10", "a", "a２", "a1" }.ToList();

            names.Sort((x, y) => new Form1.StringNum(x).CompareTo(new Form1.StringNum(y)));

            // Numbers compare by value, with the full-width ２ counted as 2, so a1, a２, a10 follow
            // each other. The plain "a" comes after all of them, then b.
            Assert.Equal(new[] { "a1", "a２", "a10", "a", "b" }, names);
        }

        [Fact]
        public void TheWheelStepsTheIntervalByItsUnitAndTheCheckBoxesActOnTheWindow() {
            var form = OpenForm(Ini(Settings.Replace("Interval\t200", "Interval\t0")));
            var interval = Get<NumericUpDown>(form, "IntervalNumericUpDown");
            // A delta of 120 is one notch of the wheel.
            Action<int> wheel = delta => form.IntervalNumericUpDown_MouseWheel(interval, new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, delta));

            wheel(120);
            // From 0 in msec, one notch up gives 100. After switching to sec, one notch adds 1
            // (100 to 101), and one down takes it back. Switching the unit does not convert the
            // value.
            Assert.Equal(100, interval.Value);
            Get<ComboBox>(form, "IntervalComboBox").SelectedItem = "sec";
            wheel(120);
            Assert.Equal(101, interval.Value);
            wheel(-120);
            Assert.Equal(100, interval.Value);

            Get<CheckBox>(form, "DefaultCheckBox").Checked = true;
            // Checking Default turns the program list off; clearing On top clears TopMost.
            Assert.False(Get<ComboBox>(form, "ExeComboBox").Enabled);
            Get<CheckBox>(form, "OnTopCheckBox").Checked = false;
            Assert.False(form.TopMost);
        }

        [Fact]
        public void TheQuestionButtonOpensTheHelpWindow() {
            var form = OpenForm(Ini(Settings));

            Call(form, "QButton_Click", form, EventArgs.Empty);

            // Single fails unless exactly one FormQ is open. Closing it keeps it out of OpenForms
            // for later tests.
            var help = Application.OpenForms.OfType<FormQ>().Single();
            help.Close();
        }

        [Fact]
        public void TheProgressBoxHoldsTheBatchWhilePausedAndCancelStopsTheRest() {
            // IntervalComboBox 2 with Interval 1 is one second between files, and Progress True
            // shows the box.
            var form = OpenForm(Ini(Settings.Replace("Progress\tFalse", "Progress\tTrue").Replace("IntervalComboBox\t1", "IntervalComboBox\t2").Replace("Interval\t200", "Interval\t1")));
            // The static position is set before the box opens, so Form2_Load moves it there.
            Form1._Form2Left_ = 40;
            Form1._Form2Top_ = 50;
            // Drop blocks until the batch ends, so it runs on a pool thread. The box lives on its
            // own thread, so it is read and clicked through Invoke.
            var batch = Task.Run(() => Drop(form, "c1", "c2", "c3"));
            Assert.Single(Opened(1));
            var box = Application.OpenForms.OfType<Form2>().Single();
            var pause = box.Controls.OfType<Button>().Single(b => b.Text == "Pause");
            Assert.Equal("1 / 3", (string)box.Invoke(new Func<string>(() => box.Text)));
            // The box opens where it was last left, and keeps where it is left for ini.utf8.
            Assert.Equal(new System.Drawing.Point(40, 50), box.Invoke(new Func<object>(() => box.Location)));
            box.Invoke(new Action(() => box.Location = new System.Drawing.Point(60, 70)));

            box.Invoke(new Action(pause.PerformClick));
            // While paused, waiting about 5 s for a second open still finds only c1.
            Assert.Single(Opened(2));
            box.Invoke(new Action(pause.PerformClick));
            // Resume sets the event Form1 waits on, and c2 follows.
            Assert.Equal(new[] { "c1", "c2" }, Opened(2));
            box.Invoke(new Action(box.CancelButton.PerformClick));

            Assert.True(batch.Wait(10000));
            // After Cancel, c3 never opens, and the batch returns within 10 s.
            Assert.Equal(new[] { "c1", "c2" }, Opened(3));
            Assert.Equal(new[] { 60, 70 }, new[] { Form1._Form2Left_, Form1._Form2Top_ });

            // The cancelled wait is not carried over: the next batch waits its interval again.
            var watch = Stopwatch.StartNew();
            Drop(form, "d1", "d2");
            // 900 ms sits just under the one-second interval between d1 and d2.
            Assert.InRange(watch.ElapsedMilliseconds, 900, 10000);
        }
    }
}
