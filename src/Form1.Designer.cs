namespace USBpm
{
    partial class Form1
    {
        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.labelPWR_text = new System.Windows.Forms.Label();
            this.lblPower = new System.Windows.Forms.Label();
            this.lblUnits = new System.Windows.Forms.Label();
            this.lblTrigOn = new System.Windows.Forms.Label();
            this.lblError = new System.Windows.Forms.Label();
            this.lblSensor = new System.Windows.Forms.Label();
            this.labelInfoFreq = new System.Windows.Forms.Label();
            this.lblFreq = new System.Windows.Forms.Label();
            this.lblInfoSampling1 = new System.Windows.Forms.Label();
            this.lblInfoSampling = new System.Windows.Forms.Label();
            this.lblMinPower2 = new System.Windows.Forms.Label();
            this.lblMinPower = new System.Windows.Forms.Label();
            this.lblMinPower1 = new System.Windows.Forms.Label();
            this.lblAVGPower2 = new System.Windows.Forms.Label();
            this.lblAVGPower = new System.Windows.Forms.Label();
            this.lblAVGPower1 = new System.Windows.Forms.Label();
            this.lblMaxPower2 = new System.Windows.Forms.Label();
            this.lblMaxPower = new System.Windows.Forms.Label();
            this.lblMaxPower1 = new System.Windows.Forms.Label();
            this.lblTxt = new System.Windows.Forms.Label();
            this.lblCpu = new System.Windows.Forms.Label();
            this.labelMM = new System.Windows.Forms.Label();
            this.lblParamName = new System.Windows.Forms.Label();
            this.btn1 = new USBpm.DualFontButton();
            this.btn2 = new USBpm.DualFontButton();
            this.btn3 = new USBpm.DualFontButton();
            this.btn4 = new USBpm.DualFontButton();
            this.btn5 = new USBpm.DualFontButton();
            this.btn6 = new USBpm.DualFontButton();
            this.modeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.traceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.utilityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.langToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.eNGToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iTAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fRAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gERToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.eSPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cHIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.txtParamEdit = new System.Windows.Forms.TextBox();
            this.plotterPM = new USBpm.EVRIVEX_PwrPlotterControl();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.menuStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.modeToolStripMenuItem,
            this.traceToolStripMenuItem,
            this.utilityToolStripMenuItem,
            this.setupToolStripMenuItem,
            this.mkToolStripMenuItem,
            this.langToolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1000, 24);
            // 
            // modeToolStripMenuItem
            // 
            this.modeToolStripMenuItem.Name = "modeToolStripMenuItem";
            this.modeToolStripMenuItem.Text = "F1 Mode";
            this.modeToolStripMenuItem.Click += new System.EventHandler(this.modeToolStripMenuItem_Click);
            // 
            // traceToolStripMenuItem
            // 
            this.traceToolStripMenuItem.Name = "traceToolStripMenuItem";
            this.traceToolStripMenuItem.Text = "F2 Trace";
            this.traceToolStripMenuItem.Click += new System.EventHandler(this.traceToolStripMenuItem_Click);
            // 
            // utilityToolStripMenuItem
            // 
            this.utilityToolStripMenuItem.Name = "utilityToolStripMenuItem";
            this.utilityToolStripMenuItem.Text = "F3 Utility";
            this.utilityToolStripMenuItem.Click += new System.EventHandler(this.utilityToolStripMenuItem_Click);
            // 
            // setupToolStripMenuItem
            // 
            this.setupToolStripMenuItem.Name = "setupToolStripMenuItem";
            this.setupToolStripMenuItem.Text = "F4 Setup";
            this.setupToolStripMenuItem.Click += new System.EventHandler(this.setupToolStripMenuItem_Click);
            // 
            // mkToolStripMenuItem
            // 
            this.mkToolStripMenuItem.Name = "mkToolStripMenuItem";
            this.mkToolStripMenuItem.Text = "F5 Marker";
            this.mkToolStripMenuItem.Click += new System.EventHandler(this.mkToolStripMenuItem_Click);
            // 
            // langToolStripMenuItem1
            // 
            this.langToolStripMenuItem1.Name = "langToolStripMenuItem1";
            this.langToolStripMenuItem1.Text = "F6 Lang";
            this.langToolStripMenuItem1.Click += new System.EventHandler(this.langToolStripMenuItem1_Click);
            this.langToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.eNGToolStripMenuItem,
            this.iTAToolStripMenuItem,
            this.fRAToolStripMenuItem,
            this.gERToolStripMenuItem,
            this.eSPToolStripMenuItem,
            this.cHIToolStripMenuItem});
            // 
            // eNGToolStripMenuItem
            // 
            this.eNGToolStripMenuItem.Name = "eNGToolStripMenuItem";
            this.eNGToolStripMenuItem.Text = "ENG";
            this.eNGToolStripMenuItem.Click += new System.EventHandler(this.langItemToolStripMenuItem_Click);
            // 
            // iTAToolStripMenuItem
            // 
            this.iTAToolStripMenuItem.Name = "iTAToolStripMenuItem";
            this.iTAToolStripMenuItem.Text = "ITA";
            this.iTAToolStripMenuItem.Click += new System.EventHandler(this.langItemToolStripMenuItem_Click);
            // 
            // fRAToolStripMenuItem
            // 
            this.fRAToolStripMenuItem.Name = "fRAToolStripMenuItem";
            this.fRAToolStripMenuItem.Text = "FRA";
            this.fRAToolStripMenuItem.Click += new System.EventHandler(this.langItemToolStripMenuItem_Click);
            // 
            // gERToolStripMenuItem
            // 
            this.gERToolStripMenuItem.Name = "gERToolStripMenuItem";
            this.gERToolStripMenuItem.Text = "GER";
            this.gERToolStripMenuItem.Click += new System.EventHandler(this.langItemToolStripMenuItem_Click);
            // 
            // eSPToolStripMenuItem
            // 
            this.eSPToolStripMenuItem.Name = "eSPToolStripMenuItem";
            this.eSPToolStripMenuItem.Text = "ESP";
            this.eSPToolStripMenuItem.Click += new System.EventHandler(this.langItemToolStripMenuItem_Click);
            // 
            // cHIToolStripMenuItem
            // 
            this.cHIToolStripMenuItem.Name = "cHIToolStripMenuItem";
            this.cHIToolStripMenuItem.Text = "CHI";
            this.cHIToolStripMenuItem.Click += new System.EventHandler(this.langItemToolStripMenuItem_Click);
            // 
            // labelPWR_text
            // 
            this.labelPWR_text.Location = new System.Drawing.Point(8, 4);
            this.labelPWR_text.Name = "labelPWR_text";
            this.labelPWR_text.Size = new System.Drawing.Size(120, 18);
            this.labelPWR_text.Text = "Power";
            // 
            // lblPower
            // 
            this.lblPower.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Bold);
            this.lblPower.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblPower.Location = new System.Drawing.Point(8, 22);
            this.lblPower.Name = "lblPower";
            this.lblPower.Size = new System.Drawing.Size(260, 58);
            this.lblPower.Text = "---";
            // 
            // lblUnits
            // 
            this.lblUnits.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.lblUnits.Location = new System.Drawing.Point(270, 40);
            this.lblUnits.Name = "lblUnits";
            this.lblUnits.Size = new System.Drawing.Size(75, 34);
            this.lblUnits.Text = "dBm";
            // 
            // lblTrigOn
            // 
            this.lblTrigOn.ForeColor = System.Drawing.Color.Red;
            this.lblTrigOn.Location = new System.Drawing.Point(8, 86);
            this.lblTrigOn.Name = "lblTrigOn";
            this.lblTrigOn.Size = new System.Drawing.Size(80, 18);
            this.lblTrigOn.Text = "TRIG ON";
            this.lblTrigOn.Visible = false;
            // 
            // lblError
            // 
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(92, 86);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(250, 18);
            this.lblError.Text = "Sensor not found";
            this.lblError.Visible = false;
            // 
            // lblSensor
            // 
            this.lblSensor.Location = new System.Drawing.Point(350, 4);
            this.lblSensor.Name = "lblSensor";
            this.lblSensor.Size = new System.Drawing.Size(430, 20);
            this.lblSensor.Text = "";
            // 
            // labelInfoFreq
            // 
            this.labelInfoFreq.Location = new System.Drawing.Point(350, 28);
            this.labelInfoFreq.Name = "labelInfoFreq";
            this.labelInfoFreq.Size = new System.Drawing.Size(90, 20);
            this.labelInfoFreq.Text = "Freq [MHz]:";
            // 
            // lblFreq
            // 
            this.lblFreq.Location = new System.Drawing.Point(440, 28);
            this.lblFreq.Name = "lblFreq";
            this.lblFreq.Size = new System.Drawing.Size(90, 20);
            this.lblFreq.Text = "";
            // 
            // lblInfoSampling1
            // 
            this.lblInfoSampling1.Location = new System.Drawing.Point(540, 28);
            this.lblInfoSampling1.Name = "lblInfoSampling1";
            this.lblInfoSampling1.Size = new System.Drawing.Size(100, 20);
            this.lblInfoSampling1.Text = "Period [ms]:";
            // 
            // lblInfoSampling
            // 
            this.lblInfoSampling.Location = new System.Drawing.Point(640, 28);
            this.lblInfoSampling.Name = "lblInfoSampling";
            this.lblInfoSampling.Size = new System.Drawing.Size(140, 20);
            this.lblInfoSampling.Text = "";
            // 
            // lblMinPower2
            // 
            this.lblMinPower2.Location = new System.Drawing.Point(350, 54);
            this.lblMinPower2.Name = "lblMinPower2";
            this.lblMinPower2.Size = new System.Drawing.Size(40, 20);
            this.lblMinPower2.Text = "Min:";
            // 
            // lblMinPower
            // 
            this.lblMinPower.Location = new System.Drawing.Point(390, 54);
            this.lblMinPower.Name = "lblMinPower";
            this.lblMinPower.Size = new System.Drawing.Size(70, 20);
            this.lblMinPower.Text = "";
            // 
            // lblMinPower1
            // 
            this.lblMinPower1.Location = new System.Drawing.Point(460, 54);
            this.lblMinPower1.Name = "lblMinPower1";
            this.lblMinPower1.Size = new System.Drawing.Size(35, 20);
            this.lblMinPower1.Text = "";
            // 
            // lblAVGPower2
            // 
            this.lblAVGPower2.Location = new System.Drawing.Point(495, 54);
            this.lblAVGPower2.Name = "lblAVGPower2";
            this.lblAVGPower2.Size = new System.Drawing.Size(40, 20);
            this.lblAVGPower2.Text = "AVG:";
            // 
            // lblAVGPower
            // 
            this.lblAVGPower.Location = new System.Drawing.Point(535, 54);
            this.lblAVGPower.Name = "lblAVGPower";
            this.lblAVGPower.Size = new System.Drawing.Size(70, 20);
            this.lblAVGPower.Text = "";
            // 
            // lblAVGPower1
            // 
            this.lblAVGPower1.Location = new System.Drawing.Point(605, 54);
            this.lblAVGPower1.Name = "lblAVGPower1";
            this.lblAVGPower1.Size = new System.Drawing.Size(35, 20);
            this.lblAVGPower1.Text = "";
            // 
            // lblMaxPower2
            // 
            this.lblMaxPower2.Location = new System.Drawing.Point(640, 54);
            this.lblMaxPower2.Name = "lblMaxPower2";
            this.lblMaxPower2.Size = new System.Drawing.Size(40, 20);
            this.lblMaxPower2.Text = "Max:";
            // 
            // lblMaxPower
            // 
            this.lblMaxPower.Location = new System.Drawing.Point(680, 54);
            this.lblMaxPower.Name = "lblMaxPower";
            this.lblMaxPower.Size = new System.Drawing.Size(70, 20);
            this.lblMaxPower.Text = "";
            // 
            // lblMaxPower1
            // 
            this.lblMaxPower1.Location = new System.Drawing.Point(750, 54);
            this.lblMaxPower1.Name = "lblMaxPower1";
            this.lblMaxPower1.Size = new System.Drawing.Size(35, 20);
            this.lblMaxPower1.Text = "";
            // 
            // lblTxt
            // 
            this.lblTxt.Location = new System.Drawing.Point(350, 84);
            this.lblTxt.Name = "lblTxt";
            this.lblTxt.Size = new System.Drawing.Size(300, 20);
            this.lblTxt.Text = "";
            // 
            // lblCpu
            // 
            this.lblCpu.Location = new System.Drawing.Point(650, 84);
            this.lblCpu.Name = "lblCpu";
            this.lblCpu.Size = new System.Drawing.Size(135, 20);
            this.lblCpu.Text = "";
            // 
            // labelMM
            // 
            this.labelMM.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold);
            this.labelMM.Location = new System.Drawing.Point(5, 4);
            this.labelMM.Name = "labelMM";
            this.labelMM.Size = new System.Drawing.Size(200, 24);
            this.labelMM.Text = "";
            // 
            // lblParamName
            // 
            this.lblParamName.Location = new System.Drawing.Point(5, 456);
            this.lblParamName.Name = "lblParamName";
            this.lblParamName.Size = new System.Drawing.Size(200, 20);
            this.lblParamName.Text = "";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.labelPWR_text,
            this.lblPower,
            this.lblUnits,
            this.lblTrigOn,
            this.lblError,
            this.lblSensor,
            this.labelInfoFreq,
            this.lblFreq,
            this.lblInfoSampling1,
            this.lblInfoSampling,
            this.lblMinPower2,
            this.lblMinPower,
            this.lblMinPower1,
            this.lblAVGPower2,
            this.lblAVGPower,
            this.lblAVGPower1,
            this.lblMaxPower2,
            this.lblMaxPower,
            this.lblMaxPower1,
            this.lblTxt,
            this.lblCpu});
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(790, 110);
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.labelMM,
            this.btn1,
            this.btn2,
            this.btn3,
            this.btn4,
            this.btn5,
            this.btn6,
            this.lblParamName,
            this.txtParamEdit});
            this.panel2.Location = new System.Drawing.Point(790, 24);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(210, 596);
            // 
            // btn1
            // 
            this.btn1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn1.Location = new System.Drawing.Point(5, 32);
            this.btn1.Name = "btn1";
            this.btn1.Size = new System.Drawing.Size(200, 64);
            this.btn1.TabStop = false;
            this.btn1.Click += new System.EventHandler(this.btn1_Click);
            // 
            // btn2
            // 
            this.btn2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn2.Location = new System.Drawing.Point(5, 102);
            this.btn2.Name = "btn2";
            this.btn2.Size = new System.Drawing.Size(200, 64);
            this.btn2.TabStop = false;
            this.btn2.Click += new System.EventHandler(this.btn2_Click);
            // 
            // btn3
            // 
            this.btn3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn3.Location = new System.Drawing.Point(5, 172);
            this.btn3.Name = "btn3";
            this.btn3.Size = new System.Drawing.Size(200, 64);
            this.btn3.TabStop = false;
            this.btn3.Click += new System.EventHandler(this.btn3_Click);
            // 
            // btn4
            // 
            this.btn4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn4.Location = new System.Drawing.Point(5, 242);
            this.btn4.Name = "btn4";
            this.btn4.Size = new System.Drawing.Size(200, 64);
            this.btn4.TabStop = false;
            this.btn4.Click += new System.EventHandler(this.btn4_Click);
            // 
            // btn5
            // 
            this.btn5.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn5.Location = new System.Drawing.Point(5, 312);
            this.btn5.Name = "btn5";
            this.btn5.Size = new System.Drawing.Size(200, 64);
            this.btn5.TabStop = false;
            this.btn5.Click += new System.EventHandler(this.btn5_Click);
            // 
            // btn6
            // 
            this.btn6.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn6.Location = new System.Drawing.Point(5, 382);
            this.btn6.Name = "btn6";
            this.btn6.Size = new System.Drawing.Size(200, 64);
            this.btn6.TabStop = false;
            this.btn6.Click += new System.EventHandler(this.btn6_Click);
            // 
            // txtParamEdit
            // 
            this.txtParamEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.txtParamEdit.Location = new System.Drawing.Point(5, 478);
            this.txtParamEdit.Name = "txtParamEdit";
            this.txtParamEdit.Size = new System.Drawing.Size(200, 24);
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.Controls.Add(this.plotterPM);
            this.panel3.Location = new System.Drawing.Point(0, 134);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(790, 486);
            // 
            // plotterPM
            // 
            this.plotterPM.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plotterPM.Name = "plotterPM";
            this.plotterPM.KeyDown += new System.Windows.Forms.KeyEventHandler(this.plotterPM_KeyDown);
            this.plotterPM.KeyUp += new System.Windows.Forms.KeyEventHandler(this.plotterPM_KeyUp);
            this.plotterPM.MouseDown += new System.Windows.Forms.MouseEventHandler(this.plotterPM_MouseDown);
            this.plotterPM.MouseUp += new System.Windows.Forms.MouseEventHandler(this.plotterPM_MouseUp);
            this.plotterPM.MouseEnter += new System.EventHandler(this.plotterPM_MouseEnter);
            this.plotterPM.MouseMove += new System.Windows.Forms.MouseEventHandler(this.plotterPM_MouseMove);
            this.plotterPM.MouseLeave += new System.EventHandler(this.plotterPM_MouseLeave);
            // 
            // timer1
            // 
            this.timer1.Interval = 200;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 1000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(1000, 620);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.menuStrip1);
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "USBpm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormPlotter_KeyPress);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
