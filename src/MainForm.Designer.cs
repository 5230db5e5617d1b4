namespace Transmitter {
    partial class MainForm {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Threading.CancellationTokenSource cts;
        private System.Threading.Tasks.Task mainTask;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.logTB = new System.Windows.Forms.TextBox();
            this.startButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.addressTB = new System.Windows.Forms.TextBox();
            this.stopButton = new System.Windows.Forms.Button();
            this.checkCRC = new System.Windows.Forms.CheckBox();
            this.progressPB = new System.Windows.Forms.ProgressBar();
            this.stateL = new System.Windows.Forms.Label();
            this.progressL = new System.Windows.Forms.Label();
            this.sendRB = new System.Windows.Forms.RadioButton();
            this.receiveRB = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // logTB
            // 
            this.logTB.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.logTB.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.logTB.Location = new System.Drawing.Point(3, 3);
            this.logTB.Multiline = true;
            this.logTB.Name = "logTB";
            this.logTB.ReadOnly = true;
            this.logTB.Size = new System.Drawing.Size(562, 219);
            this.logTB.TabIndex = 0;
            this.logTB.WordWrap = false;
            // 
            // startButton
            // 
            this.startButton.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.startButton.FlatAppearance.BorderSize = 0;
            this.startButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.startButton.Image = global::Transmitter.Properties.Resources.play;
            this.startButton.Location = new System.Drawing.Point(488, 288);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(30, 30);
            this.startButton.TabIndex = 1;
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 229);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "IP address:";
            // 
            // addressTB
            // 
            this.addressTB.Location = new System.Drawing.Point(7, 245);
            this.addressTB.Name = "addressTB";
            this.addressTB.Size = new System.Drawing.Size(216, 20);
            this.addressTB.TabIndex = 4;
            this.addressTB.Text = "127.0.0.1:2555";
            // 
            // stopButton
            // 
            this.stopButton.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.stopButton.FlatAppearance.BorderSize = 0;
            this.stopButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.stopButton.Image = global::Transmitter.Properties.Resources.cancel;
            this.stopButton.Location = new System.Drawing.Point(524, 288);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(30, 30);
            this.stopButton.TabIndex = 6;
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // checkCRC
            // 
            this.checkCRC.AutoSize = true;
            this.checkCRC.Location = new System.Drawing.Point(389, 243);
            this.checkCRC.Name = "checkCRC";
            this.checkCRC.Size = new System.Drawing.Size(76, 17);
            this.checkCRC.TabIndex = 7;
            this.checkCRC.Text = "Checksum";
            this.checkCRC.UseVisualStyleBackColor = true;
            // 
            // progressPB
            // 
            this.progressPB.Location = new System.Drawing.Point(7, 290);
            this.progressPB.Name = "progressPB";
            this.progressPB.Size = new System.Drawing.Size(475, 23);
            this.progressPB.Step = 1;
            this.progressPB.TabIndex = 8;
            // 
            // stateL
            // 
            this.stateL.AutoSize = true;
            this.stateL.Location = new System.Drawing.Point(4, 274);
            this.stateL.Name = "stateL";
            this.stateL.Size = new System.Drawing.Size(32, 13);
            this.stateL.TabIndex = 9;
            this.stateL.Text = "Sent:";
            // 
            // progressL
            // 
            this.progressL.Location = new System.Drawing.Point(404, 274);
            this.progressL.Name = "progressL";
            this.progressL.Size = new System.Drawing.Size(78, 13);
            this.progressL.TabIndex = 10;
            this.progressL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // sendRB
            // 
            this.sendRB.AutoSize = true;
            this.sendRB.Location = new System.Drawing.Point(14, 14);
            this.sendRB.Name = "sendRB";
            this.sendRB.Size = new System.Drawing.Size(50, 17);
            this.sendRB.TabIndex = 11;
            this.sendRB.Text = "Send";
            this.sendRB.UseVisualStyleBackColor = true;
            this.sendRB.CheckedChanged += new System.EventHandler(this.sendRB_CheckedChanged);
            // 
            // receiveRB
            // 
            this.receiveRB.AutoSize = true;
            this.receiveRB.Checked = true;
            this.receiveRB.Location = new System.Drawing.Point(70, 14);
            this.receiveRB.Name = "receiveRB";
            this.receiveRB.Size = new System.Drawing.Size(65, 17);
            this.receiveRB.TabIndex = 12;
            this.receiveRB.TabStop = true;
            this.receiveRB.Text = "Receive";
            this.receiveRB.UseVisualStyleBackColor = true;
            this.receiveRB.CheckedChanged += new System.EventHandler(this.receiveRB_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.receiveRB);
            this.groupBox1.Controls.Add(this.sendRB);
            this.groupBox1.Location = new System.Drawing.Point(239, 229);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(144, 36);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Mode";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(567, 327);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.progressL);
            this.Controls.Add(this.stateL);
            this.Controls.Add(this.progressPB);
            this.Controls.Add(this.checkCRC);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.addressTB);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.logTB);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "Hit Me Baby One More Time";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox logTB;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox addressTB;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.CheckBox checkCRC;
        private System.Windows.Forms.ProgressBar progressPB;
        private System.Windows.Forms.Label stateL;
        private System.Windows.Forms.Label progressL;
        private System.Windows.Forms.RadioButton sendRB;
        private System.Windows.Forms.RadioButton receiveRB;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
