using System;
using System.Windows.Forms;

namespace Transmitter
{
	/// <summary>
	/// The progress box that Form1.ProgressDialog shows on its own thread: a bar, Pause and Cancel.
	/// </summary>
	public class Form2 : Form
	{
		/// <summary>
		/// While set, Form1.Pause() holds the batch.
		/// </summary>
		public static bool _Form2Pause_;
		
		public ProgressBar ProgressBar1;
		public new Button CancelButton;
		Button PauseButton;
		
		public Form2()
		{
			ProgressBar1 = new ProgressBar();
			PauseButton = new Button();
			CancelButton = new ClickFirstButton();
			SuspendLayout();
			
			ProgressBar1.Location = new System.Drawing.Point(12, 12);
			ProgressBar1.Size = new System.Drawing.Size(260, 23);
			
			PauseButton.Location = new System.Drawing.Point(116, 45);
			PauseButton.Size = new System.Drawing.Size(75, 25);
			PauseButton.Text = "Pause";
			PauseButton.Click += new EventHandler(PauseButton_Click);
			
			// DialogResult.Cancel also closes the box, which ProgressDialog turns into a cancel
			// that replaces the token source its Click handler cancelled.
			CancelButton.DialogResult = DialogResult.Cancel;
			CancelButton.Location = new System.Drawing.Point(197, 45);
			CancelButton.Size = new System.Drawing.Size(75, 25);
			CancelButton.Text = "Cancel";
			
			ClientSize = new System.Drawing.Size(284, 82);
			Controls.Add(ProgressBar1);
			Controls.Add(PauseButton);
			Controls.Add(CancelButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Load += new EventHandler(Form2_Load);
			FormClosed += new FormClosedEventHandler(Form2_FormClosed);
			ResumeLayout(false);
		}
		
		/// <summary>
		/// Opens where the box was last left, once a position has been saved (not both 0).
		/// </summary>
		void Form2_Load(object sender, EventArgs e)
		{
			if (Form1._Form2Left_ != 0 || Form1._Form2Top_ != 0)
			{
				Left = Form1._Form2Left_;
				Top = Form1._Form2Top_;
			}
		}
		
		/// <summary>
		/// Keeps the box's position for the next box and for ini.utf8 (Form2Left, Form2Top).
		/// </summary>
		void Form2_FormClosed(object sender, FormClosedEventArgs e)
		{
			Form1._Form2Left_ = Left;
			Form1._Form2Top_ = Top;
		}
		
		/// <summary>
		/// Raises Click before it hands its DialogResult to the form, as on Windows. Mono closes a
		/// modal form as soon as the result is set, which would run the closing handlers first.
		/// </summary>
		class ClickFirstButton : Button
		{
			protected override void OnClick(EventArgs e)
			{
				DialogResult result = DialogResult;
				DialogResult = DialogResult.None;
				base.OnClick(e);
				DialogResult = result;
				FindForm().DialogResult = result;
			}
		}
		
		void PauseButton_Click(object sender, EventArgs e)
		{
			if (!_Form2Pause_)
			{
				_Form2Pause_ = true;
				PauseButton.Text = "Resume";
				return;
			}
			
			_Form2Pause_ = false;
			PauseButton.Text = "Pause";
			try
			{
				Form1.autoEvent.Set();
			}
			catch
			{
			}
		}
	}
}
