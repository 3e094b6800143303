namespace OBNEFEN
{
    partial class OBNEFEN
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OBNEFEN));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.radaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nastaveníToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.prostředíToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.heselToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PovelyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnSetTime = new System.Windows.Forms.ToolStripMenuItem();
            this.mnReadout = new System.Windows.Forms.ToolStripMenuItem();
            this.mnMeasure = new System.Windows.Forms.ToolStripMenuItem();
            this.mnReInicializacion = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nahráváníToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.konfiguraceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemLanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1_1000 = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.radaToolStripMenuItem,
            this.nastaveníToolStripMenuItem,
            this.PovelyMenuItem,
            this.nahráváníToolStripMenuItem,
            this.konfiguraceToolStripMenuItem,
            this.toolStripMenuItemLanguage});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(630, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "Soubory";
            // 
            // radaToolStripMenuItem
            // 
            this.radaToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.radaToolStripMenuItem.Name = "radaToolStripMenuItem";
            this.radaToolStripMenuItem.Size = new System.Drawing.Size(84, 20);
            this.radaToolStripMenuItem.Text = "&O programu";
            this.radaToolStripMenuItem.Click += new System.EventHandler(this.radaToolStripMenuItem_Click);
            // 
            // nastaveníToolStripMenuItem
            // 
            this.nastaveníToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.nastaveníToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.prostředíToolStripMenuItem,
            this.heselToolStripMenuItem});
            this.nastaveníToolStripMenuItem.Name = "nastaveníToolStripMenuItem";
            this.nastaveníToolStripMenuItem.Size = new System.Drawing.Size(71, 20);
            this.nastaveníToolStripMenuItem.Text = "&Nastavení";
            this.nastaveníToolStripMenuItem.Click += new System.EventHandler(this.nastaveníToolStripMenuItem_Click);
            // 
            // prostředíToolStripMenuItem
            // 
            this.prostředíToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("prostředíToolStripMenuItem.Image")));
            this.prostředíToolStripMenuItem.Name = "prostředíToolStripMenuItem";
            this.prostředíToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.prostředíToolStripMenuItem.Text = "&Prostředí...";
            this.prostředíToolStripMenuItem.Click += new System.EventHandler(this.prostředíToolStripMenuItem_Click);
            // 
            // heselToolStripMenuItem
            // 
            this.heselToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("heselToolStripMenuItem.Image")));
            this.heselToolStripMenuItem.Name = "heselToolStripMenuItem";
            this.heselToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.heselToolStripMenuItem.Text = "&Hesel...";
            this.heselToolStripMenuItem.Click += new System.EventHandler(this.heselToolStripMenuItem_Click);
            // 
            // PovelyMenuItem
            // 
            this.PovelyMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnSetTime,
            this.mnReadout,
            this.mnMeasure,
            this.mnReInicializacion,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.PovelyMenuItem.Name = "PovelyMenuItem";
            this.PovelyMenuItem.Size = new System.Drawing.Size(54, 20);
            this.PovelyMenuItem.Text = "&Povely";
            this.PovelyMenuItem.Click += new System.EventHandler(this.PovelyMenuItem_Click);
            // 
            // mnSetTime
            // 
            this.mnSetTime.Name = "mnSetTime";
            this.mnSetTime.Size = new System.Drawing.Size(162, 22);
            this.mnSetTime.Text = "Nastavení času...";
            this.mnSetTime.Click += new System.EventHandler(this.mnSetTime_Click);
            // 
            // mnReadout
            // 
            this.mnReadout.Name = "mnReadout";
            this.mnReadout.Size = new System.Drawing.Size(162, 22);
            this.mnReadout.Text = "Odečet...";
            this.mnReadout.Click += new System.EventHandler(this.mnReadout_Click);
            // 
            // mnMeasure
            // 
            this.mnMeasure.Name = "mnMeasure";
            this.mnMeasure.Size = new System.Drawing.Size(162, 22);
            this.mnMeasure.Text = "Měření výkonu...";
            this.mnMeasure.Click += new System.EventHandler(this.mnMeasure_Click);
            // 
            // mnReInicializacion
            // 
            this.mnReInicializacion.Name = "mnReInicializacion";
            this.mnReInicializacion.Size = new System.Drawing.Size(162, 22);
            this.mnReInicializacion.Text = "Reinicializace...";
            this.mnReInicializacion.Click += new System.EventHandler(this.mnReInicializacion_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(159, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("exitToolStripMenuItem.Image")));
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.exitToolStripMenuItem.Text = "&Konec";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // nahráváníToolStripMenuItem
            // 
            this.nahráváníToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("nahráváníToolStripMenuItem.Image")));
            this.nahráváníToolStripMenuItem.Name = "nahráváníToolStripMenuItem";
            this.nahráváníToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F8;
            this.nahráváníToolStripMenuItem.Size = new System.Drawing.Size(143, 20);
            this.nahráváníToolStripMenuItem.Text = "Nahrávání   Ctrl+F8  ";
            this.nahráváníToolStripMenuItem.Click += new System.EventHandler(this.nahráváníToolStripMenuItem_Click);
            // 
            // konfiguraceToolStripMenuItem
            // 
            this.konfiguraceToolStripMenuItem.Name = "konfiguraceToolStripMenuItem";
            this.konfiguraceToolStripMenuItem.Size = new System.Drawing.Size(83, 20);
            this.konfiguraceToolStripMenuItem.Text = "Konfigurace";
            this.konfiguraceToolStripMenuItem.Click += new System.EventHandler(this.konfiguraceToolStripMenuItem_Click);
            // 
            // toolStripMenuItemLanguage
            // 
            this.toolStripMenuItemLanguage.Name = "toolStripMenuItemLanguage";
            this.toolStripMenuItemLanguage.Size = new System.Drawing.Size(46, 20);
            this.toolStripMenuItemLanguage.Text = "Jazyk";
            this.toolStripMenuItemLanguage.Click += new System.EventHandler(this.toolStripMenuItemLanguage_Click);
            // 
            // timer1_1000
            // 
            this.timer1_1000.Enabled = true;
            this.timer1_1000.Interval = 1000;
            this.timer1_1000.Tick += new System.EventHandler(this.timer1_1000_Tick);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "XML";
            this.openFileDialog1.Filter = "Data Files(*.xml;*.dat)|*.XML;*.DAT|All files (*.*)|*.*";
            // 
            // listBox1
            // 
            this.listBox1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.listBox1.BackColor = System.Drawing.SystemColors.Info;
            this.listBox1.Font = new System.Drawing.Font("Courier New", 9.75F);
            this.listBox1.FormattingEnabled = true;
            this.listBox1.ItemHeight = 16;
            this.listBox1.Location = new System.Drawing.Point(0, 301);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(631, 36);
            this.listBox1.TabIndex = 8;
            this.listBox1.TabStop = false;
            this.listBox1.Visible = false;
            // 
            // OBNEFEN
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(630, 365);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(640, 398);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(640, 398);
            this.Name = "OBNEFEN";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "OBNEFEN";
            this.Shown += new System.EventHandler(this.OBNEFEN_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OBNEFEN_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem radaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nastaveníToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem prostředíToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem heselToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PovelyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Timer timer1_1000;
        private System.Windows.Forms.ToolStripMenuItem nahráváníToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripMenuItem mnSetTime;
        private System.Windows.Forms.ToolStripMenuItem mnReadout;
        private System.Windows.Forms.ToolStripMenuItem mnMeasure;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem mnReInicializacion;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemLanguage;
        private System.Windows.Forms.ToolStripMenuItem konfiguraceToolStripMenuItem;
    }
}
