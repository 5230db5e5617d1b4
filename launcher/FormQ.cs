/*
 * Builds the help window: one read-only, multiline text box filling the form, holding fixed lines
 * about dropping files, the Sort, Interval, Progress Box and On top options, and the layout of
 * ini.utf8.
 */
using System.Windows.Forms;

namespace Transmitter
{
	/// <summary>
	/// The help window that the "?" button opens.
	/// </summary>
	public class FormQ : Form
	{
		public FormQ()
		{
			TextBox text = new TextBox();
			text.Dock = DockStyle.Fill;
			text.Multiline = true;
			text.ReadOnly = true;
			// TabStop off keeps keyboard focus from landing in the text.
			text.TabStop = false;
			text.ScrollBars = ScrollBars.Vertical;
			// The lines are joined with CR LF, which a multiline TextBox needs to break lines;
			// each empty string gives a blank line.
			text.Text = string.Join("\r\n", new string[] {
				"Drop files on the window, or give them on the command line: they are opened one by one " +
				"with the program chosen under \"Open with\", or with the system's default program when " +
				"\"Default program\" is checked.",
				"",
				"Sort: open in natural order (a2 before a10).",
				"Interval: the wait between two files, in msec, sec, min or hour.",
				"Progress Box: show progress, Pause and Cancel for two or more files.",
				"On top: keep this window above the others.",
				"",
				"ini.utf8 (the button opens it; changes are read again at once):",
				"  BackColor<TAB>R, G, B    the window's colour, above [Path]",
				"  [Path]                   one program a line; <TAB>// starts a remark",
				"  [FormClosing]            the settings, written back on closing" });
			Controls.Add(text);
			ClientSize = new System.Drawing.Size(520, 220);
			Text = "Help";
		}
	}
}
