/*
 * Launches a list of files, given on the command line or dropped on the window, one after another,
 * either with their default program or with an executable listed in the [Path] section of
 * ini.utf8, waiting a set interval between launches. ReadConfig splits ini.utf8 into a basic part,
 * a [Path] part and a [FormClosing] part; ReadWindowConfig applies colour and window bounds, and
 * Form1_FormClosing writes the [FormClosing] part back from the controls. When the file changes on
 * disk, the watcher reloads both. SortAndOpen can order the files with StringNum, and ProcessStart
 * runs the launches on the UI thread, showing a ProgressDialog on its own thread whose cancel
 * paths stop the waits through the shared static CancellationTokenSource and autoEvent. An empty
 * __FormClosingAllText_ marks a run that must close without saving.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Transmitter
{
	public class Form1 : Form
	{
	
		/// <summary>
		/// All 32 bits set; three of these with a scale word of 0 give the interval box
		/// decimal.MaxValue as its Maximum in InitializeComponent.
		/// </summary>
		const int AllBitsSet = -1;
		
		/// <summary>
		/// Sort key for natural ordering: splits text into alternating runs of non-digits and
		/// digits, ASCII or full-width, starting with a string run (empty when the text starts with
		/// a digit), so _strings holds as many items as _numbers or one more. For "a10b2", _strings
		/// is ["a","b"] and _numbers is [10,2]; for "10x", _strings is ["","x"] and _numbers is
		/// [10].
		/// </summary>
		public class StringNum : IComparable<StringNum>
		{
			private List<string> _strings = null;
			private List<decimal> _numbers = null;
			public StringNum(string value)
			{
				_strings = new List<string>();
				_numbers = new List<decimal>();
				int start = 0;
				bool isnum = false;
				while (start < value.Length)
				{
					// pos grows while each character's digit-ness matches isnum, so a run ends at
					// the first character of the other kind.
					int pos = 0;
					while (start + pos < value.Length && (('0' <= value[start + pos] && value[start + pos] <= '9' || '０' <= value[start + pos] && value[start + pos] <= '９') == isnum)) pos++;
					
					if (isnum)
					{
						while (true)
						{
							try
							{
								// Full-width digits are narrowed to ASCII before parsing.
								_numbers.Add(decimal.Parse(Microsoft.VisualBasic.Strings.StrConv(value.Substring(start, pos),Microsoft.VisualBasic.VbStrConv.Narrow,1041)));
							}
							catch
							{
								// A run too long for decimal is shortened one digit at a time
								// until it parses; the leftover digits become the next number,
								// after an empty string entry, because the next non-digit run has
								// length zero.
								pos -= 1;
								continue;
							}
							break;
						}
					}
					else
					{
						_strings.Add(value.Substring(start, pos));
					}
					start += pos;
					isnum = !isnum;
				}
			}
			
			/// <summary>
			/// Compares piece by piece: string i, then number i. The side that runs out of pieces
			/// first sorts after the other, so "a" sorts after "a1" and "1" after "1a". String
			/// pieces use string.CompareTo, which is culture-sensitive.
			/// </summary>
			public int CompareTo(StringNum other)
			{
				int i = 0;
				for (; i < _strings.Count && i < other._strings.Count; i++)
				{
					int ret = _strings[i].CompareTo(other._strings[i]);
					if (ret != 0) return ret;
	
					if (i < _numbers.Count && i < other._numbers.Count)
					{
						ret = _numbers[i].CompareTo(other._numbers[i]);
						if (ret != 0) return ret;
					}
					else if (i == _numbers.Count && i == other._numbers.Count)
					{
						// Neither has a number after an equal string i; since _strings is at most
						// one longer than _numbers, both are at their last piece.
						return 0;
					}
					else if (i == _numbers.Count)
					{
						return +1;
					}
					else
					{
						return -1;
					}
				}
				
				if (i == _strings.Count && i == other._strings.Count)
				{
					return 0;
				}
				else if (i == _strings.Count)
				{
					return +1;
				}
				else
				{
					return -1;
				}
			}
		}
		
		/// <summary>
		/// Shared by the launch loop and the progress box thread; form_Closing swaps in a fresh
		/// source and token after a cancel.
		/// </summary>
		static CancellationTokenSource source = new CancellationTokenSource();
		static CancellationToken token = source.Token;
		
		/// <summary>
		/// Created by Pause and set by the progress box's cancel paths to wake a paused loop; null
		/// until the first pause.
		/// </summary>
		public static AutoResetEvent autoEvent;
		
		/// <summary>
		/// Raw sections of ini.utf8 as split by ReadConfig; __FormClosingAllText_ is emptied to
		/// make the form close without writing the file back.
		/// </summary>
		static string __BasicAllText_;
		static string __PathAllText_;
		public static string __FormClosingAllText_;
		
		IContainer components;
		
		CheckBox OnTopCheckBox;
		ComboBox IntervalComboBox;
		Label label1;
		NumericUpDown IntervalNumericUpDown;
		ComboBox ExeComboBox;
		CheckBox SortCheckBox;
		Button OpenButton;
		Button QButton;
		CheckBox ProgressCheckBox;
		CheckBox DefaultCheckBox;
		/// <summary>
		/// Removes duplicate paths while keeping first-seen order.
		/// </summary>
		HashSet<string> _PathSet_ = new HashSet<string>();
		static bool _FromCommandLine_;
		/// <summary>
		/// 1-based index of the file being launched; IntervalNumericUpDown_MouseWheel also reuses
		/// it as its wheel step.
		/// </summary>
		static int _Step_;
		List<string> _Files_ = new List<string>();
		string[] _Paths_;
		FileSystemWatcher FileSystemWatcher1;
		
		/// <summary>
		/// Milliseconds per interval unit, set from IntervalComboBox.
		/// </summary>
		static decimal _IntervalMultiply_ = decimal.One;
		static decimal _IntervalRepeat_ = 0;
		static decimal _IntervalLeft_ = 0;
		
		GroupBox groupBox1;
		
		public static bool _Form2Exists_ = false;
		public static int _Form2Left_;
		public static int _Form2Top_;
		static string _IniText_;
		static string _SelectedExe_;
	
		public Form1()
		{
			InitializeComponent();
			
		}
		
		public void Form1_Load(object sender, EventArgs e)
		{	
			// ini.utf8 is opened by relative path everywhere, so the working directory is pinned
			// to the program's folder first.
			Directory.SetCurrentDirectory(Application.StartupPath);

			_IniText_ = Alphaleonis.Win32.Filesystem.File.ReadAllText("ini.utf8");
			// A [Paths] header after the first lines is renamed to [Path] and the file rewritten,
			// because ReadConfig looks only for [Path].
			if (Regex.IsMatch(_IniText_, "^(.*?\r\n)[[]Paths[]]", RegexOptions.Singleline))
			{
				_IniText_ = Regex.Replace(_IniText_, "^(.*?\r\n)[[]Paths[]]", "$1[Path]", RegexOptions.Singleline);
				Alphaleonis.Win32.Filesystem.File.WriteAllText("ini.utf8", _IniText_);
			}
			
			FileSystemWatcher1.Path = Application.StartupPath;
			
			ReadConfig();
			
			// Command-line launches open the given files and then close the window at once;
			// emptying __FormClosingAllText_ makes the close skip saving.
			_Paths_ = Environment.GetCommandLineArgs();
			if (_Paths_.Length > 1)
			{
				_FromCommandLine_ = true;
				_PathSet_.UnionWith(_Paths_);
				_Files_ = _PathSet_.ToList();
				// args[0] is this program's path, and HashSet keeps the first of each path in
				// insertion order, so it is the first item even when a path is given twice.
				_Files_.RemoveAt(0);
				SortAndOpen();
				__FormClosingAllText_ = "";
			}
			
			// ReadWindowConfig can itself empty the text on bad settings, hence the second check.
			if (__FormClosingAllText_ == "") Close();
			else ReadWindowConfig();
			
			if (__FormClosingAllText_ == "") Close();
		}
		
		public void ReadConfig()
		{
			try
			{
				
				
				// Retries the read once a second while another writer holds the file, as can
				// happen right after the watcher fires.
				while (true)
				{
					try
					{
						_IniText_ = Alphaleonis.Win32.Filesystem.File.ReadAllText("ini.utf8");
						break;
					}
					catch (IOException)
					{
						Thread.Sleep(1000);
					}
				}
				
				// The basic part is everything before the [Path] header line, the path part lies
				// between the [Path] and [FormClosing] headers, and the closing part is everything
				// after the [FormClosing] header.
				__BasicAllText_ = Regex.Match(_IniText_, @"^.*?\r\n(?=[[]Path[]])", RegexOptions.Singleline).Value;
				__PathAllText_ = Regex.Match(_IniText_, @"(?<=(^|\n)[[]Path[]]\r\n).*?\r\n(?=[[]FormClosing[]])", RegexOptions.Singleline).Value;
				__FormClosingAllText_ = Regex.Match(_IniText_, @"(?<=(^|\n)[[]FormClosing[]]\r\n).+", RegexOptions.Singleline).Value;
				
				// Without a [FormClosing] header preceded by a line, or with nothing after it, the
				// config is unusable and the form will close.
				if (!(Regex.IsMatch(_IniText_, @"^.*?\r\n(?=[[]FormClosing[]])", RegexOptions.Singleline)
				      && Regex.IsMatch(_IniText_, @"(?<=(^|\n)[[]FormClosing[]]\r\n).+", RegexOptions.Singleline)))
				{
					__FormClosingAllText_ = "";
					return;
				}

				_IniText_ = __PathAllText_;
				// Each pass adds the first line that starts with text, up to a tab or a tab-separated
				// "//" remark, then removes that line. Blank and tab-indented lines are skipped.
				while (Regex.IsMatch(_IniText_, @"^[^\t\r\n]+(\t+//|\t|\r|\n|$)", RegexOptions.Multiline))
				{
					ExeComboBox.Items.Add(Regex.Match(_IniText_, @"^[^\t\r\n]+?(?=(\t+//|\t|\r|\n|$))", RegexOptions.Multiline).Value);
					_IniText_ = new Regex(@"^[^\t\r\n].*?$", RegexOptions.Multiline).Replace(_IniText_, "", 1);
				}

				try
				{
					// The index is stored 1-based. A missing, unparsable or too large value falls
					// back to the first entry; with no entries even that throws, which lands in
					// the outer catch and closes the form.
					ExeComboBox.SelectedIndex = (Convert.ToInt32(Regex.Match(__FormClosingAllText_, @"(?<=^ExeComboBox\t+)[^\t\r\n]+?(?=(\t+//|\t|\r|\n|$))", RegexOptions.Multiline).Value)-1);
				}
				catch
				{
					ExeComboBox.SelectedIndex = 0;
				}
				
				try
				{
					// Convert fails on the empty string a missing key yields, so one bad or absent
					// key resets every setting in this block to the defaults below, including
					// those already read.
					DefaultCheckBox.Checked = Convert.ToBoolean(Regex.Match(__FormClosingAllText_, @"(?<=^Default\t+)[^\t\r\n]*?(?=\t*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value);
					SortCheckBox.Checked = Convert.ToBoolean(Regex.Match(__FormClosingAllText_, @"(?<=^Sort\t+)[^\t\r\n]*?(?=\t*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value);
					ProgressCheckBox.Checked = Convert.ToBoolean(Regex.Match(__FormClosingAllText_, @"(?<=^Progress\t+)[^\t\r\n]*?(?=\t*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value);
					IntervalNumericUpDown.Value = Convert.ToDecimal(Regex.Match(__FormClosingAllText_, @"(?<=^Interval\t+)[^\t\r\n]+?(?=(\t+//|\t|\r|\n|$))", RegexOptions.Multiline).Value);
					IntervalComboBox.SelectedIndex = (Convert.ToInt32(Regex.Match(__FormClosingAllText_, @"(?<=^IntervalComboBox\t+)[^\t\r\n]+?(?=(\t+//|\t|\r|\n|$))", RegexOptions.Multiline).Value)-1);
					_Form2Left_ = Convert.ToInt32(Regex.Match(__FormClosingAllText_, @"(?<=^Form2Left\t+)[^\t\r\n]*?(?=\t*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value);
					_Form2Top_ = Convert.ToInt32(Regex.Match(__FormClosingAllText_, @"(?<=^Form2Top\t+)[^\t\r\n]*?(?=\t*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value);
				}
				catch
				{
					DefaultCheckBox.Checked = false;
					SortCheckBox.Checked = false;
					ProgressCheckBox.Checked = true;
					IntervalNumericUpDown.Value = 0;
					// Index 1 is "sec"; when the index changes, SelectedIndexChanged sets
					// _IntervalMultiply_ to 1000.
					IntervalComboBox.SelectedIndex = 1;
					_Form2Left_ = 0;
					_Form2Top_ = 0;
				}
			}
			catch
			{
				// Any other failure, such as the index error above, marks the config unusable.
				__FormClosingAllText_ = "";
			}
		}
		
		public void ReadWindowConfig()
		{
			try
			{
				// BackColor is read from the basic part as three numbers after tabs, e.g.
				// "BackColor\t250, 250, 250"; a bad value empties the closing text so the caller
				// closes the form.
				BackColor = Color.FromArgb(Convert.ToInt32(Regex.Match(__BasicAllText_, @"(?<=^BackColor\t+ *)[0-9]+?(?=[ \t]*,)", RegexOptions.Multiline).Value),
				                           Convert.ToInt32(Regex.Match(__BasicAllText_, @"(?<=^BackColor\t+ *[0-9]+ *, *)[0-9]+?(?=[ \t]*,)", RegexOptions.Multiline).Value),
				                           Convert.ToInt32(Regex.Match(__BasicAllText_, @"(?<=^BackColor\t+ *[0-9]+ *, *[0-9]+ *, *)[0-9]+?(?=[ \t]*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value));
	
				try
				{
					Left = Convert.ToInt32(Regex.Match(__FormClosingAllText_, @"(?<=^Left\t+)[^\t\r\n]*?(?=\t*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value);
					Top = Convert.ToInt32(Regex.Match(__FormClosingAllText_, @"(?<=^Top\t+)[^\t\r\n]*?(?=\t*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value);
					Width = Convert.ToInt32(Regex.Match(__FormClosingAllText_, @"(?<=^Width\t+)[^\t\r\n]*?(?=\t*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value);
				}
				catch
				{
					// Missing bounds put the window at the screen's top-left with the default
					// width.
					Left = 0;
					Top = 0;
					Width = 364;
				}
				
				OnTopCheckBox.Checked = Convert.ToBoolean(Regex.Match(__FormClosingAllText_, @"(?<=^OnTop\t+)[^\t\r\n]*?(?=\t*(\t+//|\r|\n|$))", RegexOptions.Multiline).Value);
			}
			catch
			{
				__FormClosingAllText_ = "";
				return;
			}
			
			// Only the width can change: height is locked to its current value and width kept
			// between 272 and the system's largest track width.
			MinimumSize = new Size(272, Height);
			MaximumSize = new Size(SystemInformation.MaxWindowTrackSize.Width, Height);
		}
		
		public void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Nothing is saved after a command-line run or an unusable config.
			if (__FormClosingAllText_ == "") return;

			// Restoring the normal state first makes Left, Top and Width record the normal bounds
			// rather than minimised or maximised ones.
			switch (WindowState)
			{
				case FormWindowState.Minimized:
					WindowState = FormWindowState.Normal;
					break;
				case FormWindowState.Maximized:
					WindowState = FormWindowState.Normal;
					break;
			}
			
			// The basic and [Path] parts are written back as read, but the [FormClosing] part is
			// rebuilt from the controls, so any other keys or remarks in it are dropped. Indexes
			// are stored 1-based to match ReadConfig.
			_IniText_ = __BasicAllText_ + "[Path]\r\n" + __PathAllText_ +
				"[FormClosing]\r\nLeft\t" + Left + "\r\nTop\t" + Top + "\r\nWidth\t" + Width + "\r\nOnTop\t" + OnTopCheckBox.Checked.ToString() + "\r\nDefault\t" + DefaultCheckBox.Checked.ToString() +
				"\r\nSort\t" + SortCheckBox.Checked.ToString() + "\r\nProgress\t" + ProgressCheckBox.Checked.ToString() + "\r\nForm2Left\t" + _Form2Left_ + "\r\nForm2Top\t" + _Form2Top_ + "\r\nIntervalComboBox\t" + (IntervalComboBox.SelectedIndex + 1) + "\r\nExeComboBox\t" + (ExeComboBox.SelectedIndex + 1) + "\r\nInterval\t" + IntervalNumericUpDown.Value;
			
			// The file is rewritten only when its content would differ.
			if (_IniText_ != "" && _IniText_ != Alphaleonis.Win32.Filesystem.File.ReadAllText("ini.utf8"))
			{
				Alphaleonis.Win32.Filesystem.File.WriteAllText("ini.utf8", _IniText_);	
			}
		}
		
		void Form1_Resize(object sender, EventArgs e)
		{
			// Keeps the group box and its exe list stretched with the window.
			groupBox1.Width = Width - 40;
			ExeComboBox.Width = groupBox1.Width - 12;
		}
		
		void Form1_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}
		
		void Form1_DragDrop(object sender, DragEventArgs e)
		{
			// A new drop replaces the previous list; duplicates are removed as for command-line
			// paths.
			_Paths_ = (string[])e.Data.GetData(DataFormats.FileDrop, false);
			_PathSet_.Clear();
			_PathSet_.UnionWith(_Paths_);
			_Files_ = _PathSet_.ToList();

			SortAndOpen();
		}
		
		public void SortAndOpen()
		{
			if (SortCheckBox.Checked)
			{			
				// Each comparison builds two fresh StringNum keys.
				_Files_.Sort((string a, string b) => new StringNum(a).CompareTo(new StringNum(b)));
			}
			ProcessStart();
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			
			base.Dispose(disposing);
		}
		
		public void ProcessStart()
		{	
			ProgressDialog _ProgressDialog = new ProgressDialog();
			
			// The box is shown only for two or more files; otherwise _Form2Exists_ and Canceled
			// stay false, so the cancel checks below never fire.
			if (ProgressCheckBox.Checked && _Files_.Count >= 2)
			{
				_ProgressDialog.Minimum = 0;
				_ProgressDialog.Maximum = _Files_.Count;
				_ProgressDialog.Value = 0;
				_ProgressDialog.Title = "0 / " + _Files_.Count;
				_ProgressDialog.Show(this);
				_Form2Exists_ = true;
			}

			if (DefaultCheckBox.Checked)
			{
				for (_Step_ = 1; _Step_ <= _Files_.Count; _Step_++)
				{
					try
					{
						// Launch failures are ignored and the run goes on with the next file.
						Process.Start(_Files_[_Step_ - 1]);
					}
					catch
					{
					}
					if (_Form2Exists_)
					{
						_ProgressDialog.Value += 1;
						// Stepping past the new value and back, raising Maximum by one first when
						// the value is already at the end, makes the bar draw the value at once
						// rather than animate toward it.
						if (_ProgressDialog.Value == _ProgressDialog.Maximum)
						{
							_ProgressDialog.Maximum += 1;
							_ProgressDialog.Value += 1;
							_ProgressDialog.Value -= 1;
							_ProgressDialog.Maximum -= 1;
						}
						else
						{
							_ProgressDialog.Value += 1;
							_ProgressDialog.Value -= 1;
						}
						
						// E.g. after the third of five files the title reads "3 / 5".
						_ProgressDialog.Title = _ProgressDialog.Value + " / " + _ProgressDialog.Maximum;
						
						// A pause blocks here, and a cancel made while paused is seen right after
						// it.
						Pause();
						if (_ProgressDialog.Canceled)
						{
							_ProgressDialog.Dispose();
							_Form2Exists_ = false;
							break;
						}
					}
	
					// No wait after the last file.
					if (_Step_ < _Files_.Count)
					{
						CancelableSleep();
						Pause();
						if (_ProgressDialog.Canceled)
						{
							_ProgressDialog.Dispose();
							_Form2Exists_ = false;
							break;
						}
					}
				}
			}
			else
			{
				for (_Step_ = 1; _Step_ <= _Files_.Count; _Step_++)
				{
					try
					{
						// The path is quoted so paths with spaces reach the chosen program as one
						// argument.
						Process.Start(Convert.ToString(ExeComboBox.SelectedItem), "\"" + _Files_[_Step_ - 1] + "\"");
					}
					catch
					{
					}
					
					if (_Form2Exists_)
					{
						_ProgressDialog.Value += 1;
						if (_ProgressDialog.Value == _ProgressDialog.Maximum)
						{
							_ProgressDialog.Maximum += 1;
							_ProgressDialog.Value += 1;
							_ProgressDialog.Value -= 1;
							_ProgressDialog.Maximum -= 1;
						}
						else
						{
							_ProgressDialog.Value += 1;
							_ProgressDialog.Value -= 1;
						}
						
						_ProgressDialog.Title = _ProgressDialog.Value + " / " + _ProgressDialog.Maximum;
						
						Pause();
						if (_ProgressDialog.Canceled)
						{
							_ProgressDialog.Dispose();
							_Form2Exists_ = false;
							break;
						}
					}
	
						if (_Step_ < _Files_.Count)
					{
						CancelableSleep();
						Pause();
						if (_ProgressDialog.Canceled)
						{
							_ProgressDialog.Dispose();
							_Form2Exists_ = false;
							break;
						}
					}
				}
			}
			
			// Closes a box that was not cancelled, once all files are launched.
			if (_Form2Exists_) {
				_ProgressDialog.Dispose();
				_Form2Exists_ = false;
			}
		}

		void IntervalComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (IntervalComboBox.SelectedItem as string)
			{
				// E.g. 2 min gives 2 × 60,000 = 120,000 ms.
				case "msec":
					_IntervalMultiply_ = 1;
					break;
				case "sec":
					_IntervalMultiply_ = 1000;
					break;
				case "min":
					_IntervalMultiply_ = 1000 * 60;
					break;
				case "hour":
					_IntervalMultiply_ = 1000 * 60 * 60;
					break;
			}
		}
		
		public void IntervalNumericUpDown_MouseWheel(object sender, MouseEventArgs e)
		{	
			// The wheel moves the interval by 100 in msec and by 1 in other units, clamped to the
			// box's range.
			switch (IntervalComboBox.SelectedItem as string)
			{
				case "msec":
					_Step_ = 100;
					break;
				default:
					_Step_ = 1;
					break;
			}
			
			if (e.Delta > 0)
			{
				if (IntervalNumericUpDown.Value > IntervalNumericUpDown.Maximum - _Step_)
				{
					IntervalNumericUpDown.Value = IntervalNumericUpDown.Maximum;
				}
				else
				{
					IntervalNumericUpDown.Value += _Step_;
				}
			}
			
			if (e.Delta < 0)
			{
				if (IntervalNumericUpDown.Value < IntervalNumericUpDown.Minimum + _Step_)
				{
					IntervalNumericUpDown.Value = IntervalNumericUpDown.Minimum;
				}
				else
				{
					IntervalNumericUpDown.Value -= _Step_;
				}
			}
			// Moves the caret to the end; marking the event handled stops NumericUpDown from also
			// applying its own wheel step.
			IntervalNumericUpDown.Select(IntervalNumericUpDown.Text.Length, 0);
			((HandledMouseEventArgs)e).Handled = true;
		}
		
		void OnTopCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (OnTopCheckBox.Checked)
			{
				TopMost = true;
			}
			else
			{
				TopMost = false;
			}
		}
		
		void OpenButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Opens ini.utf8 with its associated program, falling back to Notepad when that
				// fails.
				Process.Start("ini.utf8");
			}
			catch
			{
				Process.Start("notepad", "ini.utf8");
			}
		}
		
		/// <summary>
		/// Runs on the UI thread through the watcher's SynchronizingObject; reloads lists and
		/// settings and reapplies colour and bounds, closing the form if the new file is unusable.
		/// </summary>
		void FileSystemWatcher1_Changed(object sender, FileSystemEventArgs e)
		{
			// The selection is kept by name, as the reload rebuilds the list.
			_SelectedExe_ = Convert.ToString(ExeComboBox.SelectedItem);
			ExeComboBox.Items.Clear();
			ReadConfig();
			try
			{
				ExeComboBox.SelectedItem = _SelectedExe_;
			}
			catch
			{
				ExeComboBox.SelectedIndex = 0;
			}
			
			if (__FormClosingAllText_ == "") Close();
			else ReadWindowConfig();
			
			if (__FormClosingAllText_ == "") Close();
		}
		
		void QButton_Click(object sender, EventArgs e)
		{
			new FormQ().Show();
		}
		
		void DefaultCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			
			if (DefaultCheckBox.Checked)
			{
				// The chosen exe is not used when files open with their default program.
				ExeComboBox.Enabled = false;
			}
			else
			{
				ExeComboBox.Enabled = true;
			}
		}
		
		public void CancelableSleep()
		{
			try
			{
				// Waits Value × _IntervalMultiply_ ms on the token's handle, so a cancel ends the
				// wait early. Above Int32.MaxValue ms Convert.ToInt32 throws.
				token.WaitHandle.WaitOne(Convert.ToInt32(IntervalNumericUpDown.Value * _IntervalMultiply_));
			}
			catch
			{
				// The fallback waits Value ms, _IntervalMultiply_ times, each split into chunks no
				// longer than Int32.MaxValue. E.g. 720 hours is 720 × 3,600,000 = 2,592,000,000
				// ms, too large, so it waits 720 ms 3,600,000 times.
				for (_IntervalRepeat_ = 1; _IntervalRepeat_ <= _IntervalMultiply_; _IntervalRepeat_++)
				{
					_IntervalLeft_ = IntervalNumericUpDown.Value;
					while (_IntervalLeft_ > 0)
					{
						if (_IntervalLeft_ > Int32.MaxValue)
						{
							token.WaitHandle.WaitOne(Int32.MaxValue);
							_IntervalLeft_ -= Int32.MaxValue;
						}
						else
						{
							token.WaitHandle.WaitOne(Convert.ToInt32(_IntervalLeft_));
							break;
						}
					}				
				}
			}
		}
		
		public void Pause()
		{
			// While Form2._Form2Pause_ is set, the launch loop blocks on autoEvent; the box's
			// cancel paths clear the flag.
			if (Form2._Form2Pause_)
			{
				autoEvent = new AutoResetEvent(false);
				// Read again: a Cancel or Resume before the new event existed set the old one.
				if (Form2._Form2Pause_)
				{
					autoEvent.WaitOne();
				}
			}
		}
		
		/// <summary>
		/// Runs Form2 modally on its own background STA thread so the box stays responsive while
		/// the UI thread is blocked in launches and waits. Setters store into volatile fields and,
		/// once the form exists, Invoke an update on the box's thread and wait for it; values set
		/// before Show are applied by Run.
		/// </summary>
		public class ProgressDialog : IDisposable
		{
			private volatile string _title = "";
			private volatile bool _canceled;
		
			public string Title
			{
				get
				{
					return _title;
				}
				set
				{
					_title = value;
					if(form != null)
					{
						form.Invoke(new MethodInvoker(SetTitle));
					}
				}
			}
		
			public int Minimum
			{
				get
				{
					return _minimum;
				}
				set
				{
					_minimum = value;
					if(form != null)
					{
						form.Invoke(new MethodInvoker(SetProgressMinimum));
					}
				}
			}
		
			public int Maximum
			{
				get
				{
					return _maximum;
				}
				set
				{
					_maximum = value;
					if(form != null)
					{
						form.Invoke(new MethodInvoker(SetProgressMaximum));
					}
				}
			}
		
			public int Value
			{
				get
				{
					return _value;
				}
				set
				{
					_value = value;
					if(form != null)
					{
						form.Invoke(new MethodInvoker(SetProgressValue));
					}
				}
			}
		
			public bool Canceled
			{
				get
				{
					return _canceled;
				}
			}
		
			/// <summary>
			/// Blocks until the box is first activated, so form is set before later property writes
			/// Invoke on it.
			/// </summary>
			public void Show(Form owner)
			{
				_canceled = false;
				startEvent = new ManualResetEvent(false);
				this.ownerForm = owner;
				thread = new Thread(new ThreadStart(Run));
				thread.IsBackground = true;
				thread.ApartmentState = ApartmentState.STA;
				thread.Start();
				startEvent.WaitOne();
			}
		
			public void Show()
			{
				Show(null);
			}
		
			private void Run()
			{
				form = new Form2();
				form.Text = _title;
				form.CancelButton.Click += CancelButton_Click;
				form.Closing += form_Closing;
				form.Activated += form_Activated;
				form.ProgressBar1.Minimum = _minimum;
				form.ProgressBar1.Maximum = _maximum;
				form.ProgressBar1.Value = _value;
				if (ownerForm != null)
				{
					form.StartPosition = FormStartPosition.Manual;
					// Centres the box over the owner.
					form.Left = ownerForm.Left + (ownerForm.Width - form.Width ) / 2 ;
					form.Top = ownerForm.Top + (ownerForm.Height - form.Height) / 2;
				}
				// ShowDialog returns only when form_Closing lets a close through, which needs the
				// closing flag set by Close; the thread then disposes the form and ends, letting
				// Dispose's Join return.
				form.ShowDialog();
				form.Dispose();
			}
		
			/// <summary>
			/// The flag is set on the box's thread, after a Cancel click there has run its
			/// form_Closing, which must still see the close as a cancel.
			/// </summary>
			public void Close()
			{
				form.Invoke(new MethodInvoker(delegate { closing = true; form.Close(); }));
			}
		
			/// <summary>
			/// Closes the box and waits for its thread, which disposes it. Closing, not only
			/// disposing, lets Mono enable again the windows that its ShowDialog disabled.
			/// </summary>
			public void Dispose()
			{
				Close();
				thread.Join();
			}
			
			private volatile int _minimum;
			private volatile int _maximum;
			private volatile int _value;
			private volatile Form2 form;
			ManualResetEvent startEvent;
			private volatile bool closing;
		
			Form ownerForm;
		
			Thread thread;
		
			private void SetProgressValue()
			{
				if(form != null && !form.IsDisposed)
				{
					form.ProgressBar1.Value = _value;
				}
			}
		
			private void SetTitle()
			{
				if(form != null && !form.IsDisposed)
				{
					form.Text = _title;
				}
			}
		
			private void SetProgressMaximum()
			{
				if(form != null && !form.IsDisposed)
				{
					form.ProgressBar1.Maximum = _maximum;
				}
			}
		
			private void SetProgressMinimum()
			{
				if(form != null && !form.IsDisposed)
				{
					form.ProgressBar1.Minimum = _minimum;
				}
			}
		
			void CancelButton_Click(object sender, EventArgs e)
			{
				// A cancel releases a paused loop and ends the current wait. autoEvent is null
				// until the first pause, and the empty catch absorbs that.
				_canceled = true;
				
				Form2._Form2Pause_ = false;
				try
				{
					Form1.autoEvent.Set();
				}
				catch
				{
				}
				
				Form1.source.Cancel();
			}
		
			void form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
			{
				// Closes not made through Close, such as the title-bar button, are refused and
				// treated as a cancel; the loop then sees Canceled and disposes the box. A fresh
				// source is made so the next run's waits are not cut short by this cancel.
				if (!closing)
				{
					e.Cancel = true;
					_canceled = true;
					
					Form2._Form2Pause_ = false;
					try
					{
						Form1.autoEvent.Set();
					}
					catch
					{
					}
					
					if (Form1.source.IsCancellationRequested == false)
					{
						Form1.source.Cancel();
					}
					
					Form1.source = new CancellationTokenSource();
					Form1.token = Form1.source.Token;
				}
			}
		
			void form_Activated(object sender, EventArgs e)
			{
				// Only the first activation signals Show.
				form.Activated -= form_Activated;
				startEvent.Set();
			}
		}
		
		/// <summary>
		/// Designer layout. The watcher's SynchronizingObject is this form, so its events arrive on
		/// the UI thread; IntervalComboBox starts with no selection until ReadConfig sets one.
		/// </summary>
		void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.OnTopCheckBox = new System.Windows.Forms.CheckBox();
			this.IntervalNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.IntervalComboBox = new System.Windows.Forms.ComboBox();
			this.SortCheckBox = new System.Windows.Forms.CheckBox();
			this.ExeComboBox = new System.Windows.Forms.ComboBox();
			this.OpenButton = new System.Windows.Forms.Button();
			this.QButton = new System.Windows.Forms.Button();
			this.ProgressCheckBox = new System.Windows.Forms.CheckBox();
			this.DefaultCheckBox = new System.Windows.Forms.CheckBox();
			this.FileSystemWatcher1 = new System.IO.FileSystemWatcher();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			((System.ComponentModel.ISupportInitialize)(this.IntervalNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.FileSystemWatcher1)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// OnTopCheckBox
			// 
			this.OnTopCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OnTopCheckBox.AutoSize = true;
			this.OnTopCheckBox.Location = new System.Drawing.Point(240, 124);
			this.OnTopCheckBox.Name = "OnTopCheckBox";
			this.OnTopCheckBox.Size = new System.Drawing.Size(58, 16);
			this.OnTopCheckBox.TabIndex = 1;
			this.OnTopCheckBox.Text = "On top";
			this.OnTopCheckBox.UseVisualStyleBackColor = true;
			this.OnTopCheckBox.CheckedChanged += new System.EventHandler(this.OnTopCheckBox_CheckedChanged);
			// 
			// IntervalNumericUpDown
			// 
			this.IntervalNumericUpDown.Location = new System.Drawing.Point(14, 99);
			this.IntervalNumericUpDown.Maximum = new decimal(new int[] {
									AllBitsSet,
									AllBitsSet,
									AllBitsSet,
									0});
			this.IntervalNumericUpDown.Name = "IntervalNumericUpDown";
			this.IntervalNumericUpDown.Size = new System.Drawing.Size(65, 19);
			this.IntervalNumericUpDown.TabIndex = 5;
			this.IntervalNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.IntervalNumericUpDown.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.IntervalNumericUpDown_MouseWheel);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 84);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(43, 12);
			this.label1.TabIndex = 6;
			this.label1.Text = "Interval";
			// 
			// IntervalComboBox
			// 
			this.IntervalComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.IntervalComboBox.FormattingEnabled = true;
			this.IntervalComboBox.Items.AddRange(new object[] {
									"msec",
									"sec",
									"min",
									"hour"});
			this.IntervalComboBox.Location = new System.Drawing.Point(85, 99);
			this.IntervalComboBox.Name = "IntervalComboBox";
			this.IntervalComboBox.Size = new System.Drawing.Size(52, 20);
			this.IntervalComboBox.TabIndex = 7;
			this.IntervalComboBox.SelectedIndexChanged += new System.EventHandler(this.IntervalComboBox_SelectedIndexChanged);
			// 
			// SortCheckBox
			// 
			this.SortCheckBox.AutoSize = true;
			this.SortCheckBox.Location = new System.Drawing.Point(14, 124);
			this.SortCheckBox.Name = "SortCheckBox";
			this.SortCheckBox.Size = new System.Drawing.Size(45, 16);
			this.SortCheckBox.TabIndex = 11;
			this.SortCheckBox.Text = "Sort";
			this.SortCheckBox.UseVisualStyleBackColor = true;
			// 
			// ExeComboBox
			// 
			this.ExeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ExeComboBox.FormattingEnabled = true;
			this.ExeComboBox.Location = new System.Drawing.Point(6, 40);
			this.ExeComboBox.Name = "ExeComboBox";
			this.ExeComboBox.Size = new System.Drawing.Size(282, 20);
			this.ExeComboBox.TabIndex = 10;
			// 
			// OpenButton
			// 
			this.OpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.OpenButton.Location = new System.Drawing.Point(271, 84);
			this.OpenButton.Name = "OpenButton";
			this.OpenButton.Size = new System.Drawing.Size(55, 25);
			this.OpenButton.TabIndex = 12;
			this.OpenButton.Text = "ini.utf8";
			this.OpenButton.UseVisualStyleBackColor = true;
			this.OpenButton.Click += new System.EventHandler(this.OpenButton_Click);
			// 
			// QButton
			// 
			this.QButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.QButton.Image = ((System.Drawing.Image)(resources.GetObject("QButton.Image")));
			this.QButton.Location = new System.Drawing.Point(304, 118);
			this.QButton.Name = "QButton";
			this.QButton.Size = new System.Drawing.Size(22, 22);
			this.QButton.TabIndex = 14;
			this.QButton.UseVisualStyleBackColor = true;
			this.QButton.Click += new System.EventHandler(this.QButton_Click);
			// 
			// ProgressCheckBox
			// 
			this.ProgressCheckBox.AutoSize = true;
			this.ProgressCheckBox.Location = new System.Drawing.Point(65, 124);
			this.ProgressCheckBox.Name = "ProgressCheckBox";
			this.ProgressCheckBox.Size = new System.Drawing.Size(93, 16);
			this.ProgressCheckBox.TabIndex = 15;
			this.ProgressCheckBox.Text = "Progress Box";
			this.ProgressCheckBox.UseVisualStyleBackColor = true;
			// 
			// DefaultCheckBox
			// 
			this.DefaultCheckBox.AutoSize = true;
			this.DefaultCheckBox.Location = new System.Drawing.Point(6, 18);
			this.DefaultCheckBox.Name = "DefaultCheckBox";
			this.DefaultCheckBox.Size = new System.Drawing.Size(106, 16);
			this.DefaultCheckBox.TabIndex = 16;
			this.DefaultCheckBox.Text = "Default program";
			this.DefaultCheckBox.UseVisualStyleBackColor = true;
			this.DefaultCheckBox.CheckedChanged += new System.EventHandler(this.DefaultCheckBox_CheckedChanged);
			// 
			// FileSystemWatcher1
			// 
			this.FileSystemWatcher1.EnableRaisingEvents = true;
			this.FileSystemWatcher1.Filter = "ini.utf8";
			this.FileSystemWatcher1.SynchronizingObject = this;
			this.FileSystemWatcher1.Changed += new System.IO.FileSystemEventHandler(this.FileSystemWatcher1_Changed);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.DefaultCheckBox);
			this.groupBox1.Controls.Add(this.ExeComboBox);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(294, 66);
			this.groupBox1.TabIndex = 17;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Open with";
			// 
			// Form1
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(250)))), ((int)(((byte)(250)))));
			this.ClientSize = new System.Drawing.Size(338, 152);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.OpenButton);
			this.Controls.Add(this.ProgressCheckBox);
			this.Controls.Add(this.QButton);
			this.Controls.Add(this.SortCheckBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.IntervalComboBox);
			this.Controls.Add(this.IntervalNumericUpDown);
			this.Controls.Add(this.OnTopCheckBox);
			this.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "Transmitter";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
			this.Resize += new System.EventHandler(this.Form1_Resize);
			((System.ComponentModel.ISupportInitialize)(this.IntervalNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.FileSystemWatcher1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
