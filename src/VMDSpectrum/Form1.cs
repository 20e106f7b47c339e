/*
 * Converts a wav file of 44.1 kHz, 16-bit audio into a VMD motion whose morph keys follow the
 * loudness of frequency bands over time. A file enters through the menu or by drag and drop, and
 * OpenWaveFile checks it, then stores m_buf and m_openPath and enables the controls. On save,
 * GetParameter copies the GUI settings into the m_ fields, CreateBandSpectrumList fills
 * m_bandSpectList with one band vector per step, and BandSpectrumListToMotion turns those vectors
 * into keys in 0..1. Every later step reads fields that GetParameter sets, so it must run first,
 * and m_buf must already hold a valid file. When the key count reaches the limit, SplitVmdSkin can
 * cut the keys into several files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;
using CommonLib.DXSound;
using CommonLib.MathProc;
using VmdData;


namespace VMDSpectrum
{
    /// <summary>
    /// Holds the designer controls, the loaded sound buffer and the conversion settings as
    /// protected fields that the save pipeline methods share.
    /// </summary>
    internal class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// These are the spectrum bounds used when automatic range is on, and the initial text of
        /// the manual range boxes.
        /// </summary>
        private const double DefaultRangeMin = -30;
        private const double DefaultRangeMax = 10;

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem MenuItem_File;
        private System.Windows.Forms.ToolStripMenuItem MenuItem_OpenWavFile;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripMenuItem MenuItem_SaveMotion;
        private System.Windows.Forms.TextBox txtBandCount;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbFrameSkip;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkLogSpectrum;
        private System.Windows.Forms.CheckBox chkLogAxis;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtRangeMax;
        private System.Windows.Forms.TextBox txtRangeMin;
        private System.Windows.Forms.CheckBox chkAutoRange;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtSkinName;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton rdFrame1_Absolute;
        private System.Windows.Forms.RadioButton rdFrame2_Relative;
        private System.Windows.Forms.TextBox txtSplitKeyCount;
        private System.Windows.Forms.TextBox txtMaxKeyCount;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private CheckBox chkReverse;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// This stays null if DirectSound initialisation throws in the constructor, and it is still
        /// passed to NormalizeSoundBuffer when a file is opened.
        /// </summary>
        protected MDXSoundManager m_manager = null;
        /// <summary>
        /// This is set only after a wav file passes the format check in OpenWaveFile, and otherwise
        /// it is null.
        /// </summary>
        protected NormalizeSoundBuffer m_buf = null;

        protected string m_appName = "VMDSpectrum";

        protected int m_bandCount;
        protected bool m_autoRange;
        protected double m_rangeMin;
        protected double m_rangeMax;
        protected bool m_logSpectrum;
        protected bool m_logAxis;
        protected string m_skinName;


        /// <summary>
        /// Holds one array per analysis step, each of length m_bandCount. CreateBandSpectrumList
        /// clears and refills it on every save.
        /// </summary>
        protected List<double[]> m_bandSpectList = new List<double[]>();
        protected int m_frameSkip = 0;
        /// <summary>
        /// These are band centre frequencies in Hz, at which the spectrum is sampled. They are
        /// rebuilt for each save from the current band count and axis mode.
        /// </summary>
        protected double[] m_bandAxis = null;
        /// <summary>
        /// These are the frequencies of the first m_fftSize/2 spectrum bins, spaced fs/m_fftSize
        /// apart.
        /// </summary>
        protected double[] m_linearAxis = null;

        /// <summary>
        /// This is the number of samples in each analysis window. The window length is fixed, while
        /// the hop between windows comes from the frame rate and frame skip.
        /// </summary>
        protected int m_fftSize = 1024;
        /// <summary>
        /// This is the motion frame rate used to turn samples into frame steps. At 44100 Hz one
        /// frame is 1470 samples.
        /// </summary>
        protected int m_fps = 30;

        /// <summary>
        /// These defaults match the designer text, but GetParameter overwrites them from the text
        /// boxes before any split.
        /// </summary>
        protected bool m_splitFrameAbs = true;
        protected int m_splitLimit = 20000;
        protected int m_splitCount = 15000;

        /// <summary>
        /// When set, every key value v becomes 1 - v after clamping.
        /// </summary>
        protected bool m_revFlag = false;
        /// <summary>
        /// This is empty until a file opens successfully. The dialogs use it to suggest names, and
        /// the title shows its file name.
        /// </summary>
        protected string m_openPath = "";


        public Form1()
        {
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            InitializeComponent();

            // A DirectSound failure only produces a warning, so the form still opens, and opening
            // a file later can fail instead.
            try
            {
                m_manager = new MDXSoundManager(this);
            }
            catch
            {
                MessageBox.Show("DirectSoundの初期化に失敗しました", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            InitlizeCmbBox();
            // The combo holds "0" to "10", so index 2 selects a frame skip of 2, which means one
            // key set every third frame.
            cmbFrameSkip.SelectedIndex = 2;
            // This replaces the designer's "0" in both range boxes with the default bounds.
            txtRangeMax.Text = DefaultRangeMax.ToString();
            txtRangeMin.Text = DefaultRangeMin.ToString();
            // The settings panel and the save item stay disabled until a wav file has been
            // accepted.
            EnableExecState(false);
        }

        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード
        /// <summary>
        /// This is layout created by the designer. panel2 starts disabled because chkAutoRange
        /// starts checked, and the form accepts drops through the DragEnter and DragDrop handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.MenuItem_File = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItem_OpenWavFile = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItem_SaveMotion = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.txtSplitKeyCount = new System.Windows.Forms.TextBox();
            this.txtMaxKeyCount = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.rdFrame1_Absolute = new System.Windows.Forms.RadioButton();
            this.rdFrame2_Relative = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtSkinName = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkLogSpectrum = new System.Windows.Forms.CheckBox();
            this.chkLogAxis = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.txtRangeMax = new System.Windows.Forms.TextBox();
            this.txtRangeMin = new System.Windows.Forms.TextBox();
            this.chkAutoRange = new System.Windows.Forms.CheckBox();
            this.cmbFrameSkip = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtBandCount = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkReverse = new System.Windows.Forms.CheckBox();
            this.menuStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItem_File});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(386, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // MenuItem_File
            // 
            this.MenuItem_File.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItem_OpenWavFile,
            this.MenuItem_SaveMotion});
            this.MenuItem_File.Name = "MenuItem_File";
            this.MenuItem_File.Size = new System.Drawing.Size(66, 20);
            this.MenuItem_File.Text = "ファイル(&F)";
            // 
            // MenuItem_OpenWavFile
            // 
            this.MenuItem_OpenWavFile.Name = "MenuItem_OpenWavFile";
            this.MenuItem_OpenWavFile.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.MenuItem_OpenWavFile.Size = new System.Drawing.Size(205, 22);
            this.MenuItem_OpenWavFile.Text = "wavファイルを開く(&O)";
            this.MenuItem_OpenWavFile.Click += new System.EventHandler(this.MenuItem_OpenWavFile_Click);
            // 
            // MenuItem_SaveMotion
            // 
            this.MenuItem_SaveMotion.Name = "MenuItem_SaveMotion";
            this.MenuItem_SaveMotion.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.MenuItem_SaveMotion.Size = new System.Drawing.Size(205, 22);
            this.MenuItem_SaveMotion.Text = "モーション保存(&S)";
            this.MenuItem_SaveMotion.Click += new System.EventHandler(this.MenuItem_SaveMotion_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox4);
            this.panel1.Controls.Add(this.groupBox3);
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.cmbFrameSkip);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.txtBandCount);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(386, 246);
            this.panel1.TabIndex = 1;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.txtSplitKeyCount);
            this.groupBox4.Controls.Add(this.txtMaxKeyCount);
            this.groupBox4.Controls.Add(this.label7);
            this.groupBox4.Controls.Add(this.label6);
            this.groupBox4.Controls.Add(this.rdFrame1_Absolute);
            this.groupBox4.Controls.Add(this.rdFrame2_Relative);
            this.groupBox4.Location = new System.Drawing.Point(182, 121);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(186, 108);
            this.groupBox4.TabIndex = 10;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "分割関連";
            // 
            // txtSplitKeyCount
            // 
            this.txtSplitKeyCount.Location = new System.Drawing.Point(105, 73);
            this.txtSplitKeyCount.Name = "txtSplitKeyCount";
            this.txtSplitKeyCount.Size = new System.Drawing.Size(68, 19);
            this.txtSplitKeyCount.TabIndex = 2;
            this.txtSplitKeyCount.Text = "15000";
            this.txtSplitKeyCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // txtMaxKeyCount
            // 
            this.txtMaxKeyCount.Location = new System.Drawing.Point(105, 48);
            this.txtMaxKeyCount.Name = "txtMaxKeyCount";
            this.txtMaxKeyCount.Size = new System.Drawing.Size(68, 19);
            this.txtMaxKeyCount.TabIndex = 2;
            this.txtMaxKeyCount.Text = "20000";
            this.txtMaxKeyCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 76);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(93, 12);
            this.label7.TabIndex = 1;
            this.label7.Text = "分割キー数(目安)";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(15, 52);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(61, 12);
            this.label6.TabIndex = 1;
            this.label6.Text = "限界キー数";
            // 
            // rdFrame1_Absolute
            // 
            this.rdFrame1_Absolute.AutoSize = true;
            this.rdFrame1_Absolute.Checked = true;
            this.rdFrame1_Absolute.Location = new System.Drawing.Point(8, 26);
            this.rdFrame1_Absolute.Name = "rdFrame1_Absolute";
            this.rdFrame1_Absolute.Size = new System.Drawing.Size(84, 16);
            this.rdFrame1_Absolute.TabIndex = 0;
            this.rdFrame1_Absolute.TabStop = true;
            this.rdFrame1_Absolute.Text = "絶対フレーム";
            this.rdFrame1_Absolute.UseVisualStyleBackColor = true;
            // 
            // rdFrame2_Relative
            // 
            this.rdFrame2_Relative.AutoSize = true;
            this.rdFrame2_Relative.Location = new System.Drawing.Point(96, 26);
            this.rdFrame2_Relative.Name = "rdFrame2_Relative";
            this.rdFrame2_Relative.Size = new System.Drawing.Size(84, 16);
            this.rdFrame2_Relative.TabIndex = 0;
            this.rdFrame2_Relative.TabStop = true;
            this.rdFrame2_Relative.Text = "相対フレーム";
            this.rdFrame2_Relative.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.txtSkinName);
            this.groupBox3.Location = new System.Drawing.Point(16, 148);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(154, 81);
            this.groupBox3.TabIndex = 9;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "対応表情";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(16, 52);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(128, 12);
            this.label5.TabIndex = 3;
            this.label5.Text = "ex. band1, band2, ﾊﾞﾝﾄﾞ1";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(101, 30);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(37, 12);
            this.label4.TabIndex = 2;
            this.label4.Text = "+ (No)";
            // 
            // txtSkinName
            // 
            this.txtSkinName.Location = new System.Drawing.Point(15, 27);
            this.txtSkinName.Name = "txtSkinName";
            this.txtSkinName.Size = new System.Drawing.Size(80, 19);
            this.txtSkinName.TabIndex = 1;
            this.txtSkinName.Text = "band";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkLogSpectrum);
            this.groupBox2.Controls.Add(this.chkLogAxis);
            this.groupBox2.Location = new System.Drawing.Point(182, 53);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(186, 54);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "軸の対数化";
            // 
            // chkLogSpectrum
            // 
            this.chkLogSpectrum.AutoSize = true;
            this.chkLogSpectrum.Checked = true;
            this.chkLogSpectrum.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkLogSpectrum.Location = new System.Drawing.Point(16, 25);
            this.chkLogSpectrum.Name = "chkLogSpectrum";
            this.chkLogSpectrum.Size = new System.Drawing.Size(93, 16);
            this.chkLogSpectrum.TabIndex = 4;
            this.chkLogSpectrum.Text = "対数スペクトル";
            this.chkLogSpectrum.UseVisualStyleBackColor = true;
            // 
            // chkLogAxis
            // 
            this.chkLogAxis.AutoSize = true;
            this.chkLogAxis.Checked = true;
            this.chkLogAxis.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkLogAxis.Location = new System.Drawing.Point(115, 25);
            this.chkLogAxis.Name = "chkLogAxis";
            this.chkLogAxis.Size = new System.Drawing.Size(60, 16);
            this.chkLogAxis.TabIndex = 4;
            this.chkLogAxis.Text = "対数軸";
            this.chkLogAxis.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkReverse);
            this.groupBox1.Controls.Add(this.panel2);
            this.groupBox1.Controls.Add(this.chkAutoRange);
            this.groupBox1.Location = new System.Drawing.Point(16, 53);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(154, 83);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "スペクトル範囲";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.txtRangeMax);
            this.panel2.Controls.Add(this.txtRangeMin);
            this.panel2.Enabled = false;
            this.panel2.Location = new System.Drawing.Point(10, 48);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(132, 29);
            this.panel2.TabIndex = 9;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(58, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(17, 12);
            this.label3.TabIndex = 8;
            this.label3.Text = "～";
            // 
            // txtRangeMax
            // 
            this.txtRangeMax.Location = new System.Drawing.Point(81, 3);
            this.txtRangeMax.Name = "txtRangeMax";
            this.txtRangeMax.Size = new System.Drawing.Size(49, 19);
            this.txtRangeMax.TabIndex = 7;
            this.txtRangeMax.Text = "0";
            this.txtRangeMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // txtRangeMin
            // 
            this.txtRangeMin.Location = new System.Drawing.Point(3, 3);
            this.txtRangeMin.Name = "txtRangeMin";
            this.txtRangeMin.Size = new System.Drawing.Size(49, 19);
            this.txtRangeMin.TabIndex = 7;
            this.txtRangeMin.Text = "0";
            this.txtRangeMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // chkAutoRange
            // 
            this.chkAutoRange.AutoSize = true;
            this.chkAutoRange.Checked = true;
            this.chkAutoRange.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoRange.Location = new System.Drawing.Point(15, 25);
            this.chkAutoRange.Name = "chkAutoRange";
            this.chkAutoRange.Size = new System.Drawing.Size(48, 16);
            this.chkAutoRange.TabIndex = 6;
            this.chkAutoRange.Text = "自動";
            this.chkAutoRange.UseVisualStyleBackColor = true;
            this.chkAutoRange.CheckedChanged += new System.EventHandler(this.chkAutoRange_CheckedChanged);
            // 
            // cmbFrameSkip
            // 
            this.cmbFrameSkip.FormattingEnabled = true;
            this.cmbFrameSkip.Location = new System.Drawing.Point(237, 17);
            this.cmbFrameSkip.Name = "cmbFrameSkip";
            this.cmbFrameSkip.Size = new System.Drawing.Size(75, 20);
            this.cmbFrameSkip.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(154, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "フレームスキップ";
            // 
            // txtBandCount
            // 
            this.txtBandCount.Location = new System.Drawing.Point(75, 17);
            this.txtBandCount.Name = "txtBandCount";
            this.txtBandCount.Size = new System.Drawing.Size(57, 19);
            this.txtBandCount.TabIndex = 1;
            this.txtBandCount.Text = "15";
            this.txtBandCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(24, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "バンド数";
            // 
            // chkReverse
            // 
            this.chkReverse.AutoSize = true;
            this.chkReverse.Location = new System.Drawing.Point(90, 25);
            this.chkReverse.Name = "chkReverse";
            this.chkReverse.Size = new System.Drawing.Size(48, 16);
            this.chkReverse.TabIndex = 10;
            this.chkReverse.Text = "反転";
            this.chkReverse.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(386, 270);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "VMDSpectrum";
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Event_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Event_DragEnter);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Fills the frame skip choices with the strings "0" to "10". GetParameter later parses the
        /// selected text back to an int.
        /// </summary>
        protected void InitlizeCmbBox()
        {
            cmbFrameSkip.Items.Clear();
            int len = 11;
            for (int i = 0; i < len; i++)
            {
                cmbFrameSkip.Items.Add(i.ToString());
            }
        }

        /// <summary>
        /// Loads a wav file into m_buf and enables conversion only if the file opens and is 44.1
        /// kHz with 16 bits per sample. Every failure shows a warning and leaves the form disabled.
        /// </summary>
        protected void OpenWaveFile(string path)
        {
            try
            {
                string ExtName = Path.GetExtension(path);
                // The extension check ignores case, so ".WAV" is accepted, while a path with no
                // extension is rejected.
                if (ExtName.ToLower() != ".wav")
                {
                    MessageBox.Show("wavファイルではありません", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // This flag covers both a constructor exception and a null result, so the two
                // cases share one error message.
                bool flag = false;
                // The old buffer, path and enabled state are cleared first, so a failed open never
                // leaves the previous file still selected.
                m_buf = null;
                m_openPath = "";
                EnableExecState(false);
                try
                {
                    m_buf = new NormalizeSoundBuffer(path, m_manager);
                }
                catch
                {
                    flag = true;
                }
                if (m_buf == null)
                {
                    flag = true;
                }
                if (flag)
                {
                    MessageBox.Show("wavファイルが開けません", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // Any other sample rate or bit depth is refused, and m_buf is reset so that no
                // unusable buffer remains.
                if (!(m_buf.DxBuffer.Format.SamplesPerSecond == 44100 && m_buf.DxBuffer.Format.BitsPerSample == 16))
                {
                    MessageBox.Show("このフォーマットは使用できません(44.1kHz,16bitのみ対応)", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    m_buf = null;
                    return;
                }
                // The path is stored before EnableExecState so the window title can show the new
                // file name.
                m_openPath = path;
                EnableExecState(true);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// 変換できるか
        /// </summary>
        /// <param name="flag"></param>
        protected void EnableExecState(bool flag)
        {
            // Passing false greys out every setting and the save command. Passing true turns them
            // back on and adds the open file name to the title, for example "VMDSpectrum -
            // song.wav".
            panel1.Enabled = flag;
            MenuItem_SaveMotion.Enabled = flag;
            //applicationnameの変更
            string appName = m_appName;
            if (flag)
            {
                try
                {
                    appName = m_appName + " - " + Path.GetFileName(m_openPath);
                }
                catch
                {
                }
            }
            Text = appName;
        }

        /// <summary>
        /// Offers a copy effect only when the dragged data holds files. Without it, the form would
        /// not raise DragDrop.
        /// </summary>
        private void Event_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // ドラッグされてきたものがファイルだったら
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
            return;
        }

        private void Event_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {
                string[] fileName = (string[])e.Data.GetData(DataFormats.FileDrop, false);
                // Only the first dropped file is opened, and any others are ignored. Errors are
                // swallowed here because OpenWaveFile shows its own messages.
                string filePath = fileName[0];
                OpenWaveFile(filePath);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// The dialog starts at the last file opened. It has no filter, so the extension check in
        /// OpenWaveFile is what rejects files that are not wav.
        /// </summary>
        private void MenuItem_OpenWavFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                if (m_openPath != "")
                {
                    openFileDialog.FileName = m_openPath;
                }

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    OpenWaveFile(openFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Disables the form while a save runs, asks for a target path and reports failure. The
        /// finally block turns the controls back on even if an exception leaves early.
        /// </summary>
        private void MenuItem_SaveMotion_Click(object sender, EventArgs e)
        {

            try
            {
                EnableExecState(false);
                // This lets the disabled state paint before the long conversion blocks the UI
                // thread.
                Application.DoEvents();
                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {

                    if (m_openPath != "")
                    {
                        // Suggests the wav path with a .vmd extension, for example song.wav
                        // becomes song.vmd.
                        saveFileDialog.FileName = Path.ChangeExtension(m_openPath, ".vmd");
                    }
                     
                    saveFileDialog.Filter = "MMDモーションファイル (*.vmd)|*.vmd|すべてのファイル (*.*)|*.*";
                    saveFileDialog.AddExtension = true;

                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // A false result covers bad input, where GetParameter has already shown
                        // its own warning, and also any exception during conversion or writing.
                        if (!SaveMotion(saveFileDialog.FileName))
                        {
                            MessageBox.Show("モーション変換に失敗しました", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }

                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                EnableExecState(true);
            }
        }

        /// <summary>
        /// The manual range boxes can be edited only while automatic range is off.
        /// </summary>
        private void chkAutoRange_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                panel2.Enabled = !chkAutoRange.Checked;
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Runs the full pipeline and writes either one VMD file or several split files. It returns
        /// false on any exception. It returns true on success and also when the user chooses to
        /// abort at the split prompt, in which case nothing is written.
        /// </summary>
        protected bool SaveMotion(string path)
        {
            bool final_flag = false;

            try
            {
                // An invalid setting aborts the save through the catch below, so the caller then
                // shows a second, general failure message.
                if (!GetParameter())
                {
                    throw new Exception();
                }
                CreateBandSpectrumList();

                List<VmdData.VmdSkin> motionList = BandSpectrumListToMotion();

                //モーション数を超えていたら分割するかを確認する.
                bool splitFlag = false;
                // The key count is frames × bands. For example, 60 s at skip 2 gives 600 steps ×
                // 15 bands = 9000 keys, which stays below the default limit of 20000.
                if (motionList.Count >= m_splitLimit)
                {
                    if (MessageBox.Show("モーション数が限界を超えました.分割しますか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        splitFlag = true;
                    }
                    else
                    {
                        // Declining both prompts falls through to the single-file branch, which
                        // writes all keys despite the limit.
                        if (MessageBox.Show("中断しますか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            return true;
                        }
                    }
                }

                //分割保存
                if (splitFlag)
                {
                    // The keys are in frame order, so each chunk covers a contiguous frame span.
                    List<VmdSkinSplitData> splitList = SplitVmdSkin(motionList, m_splitCount, m_splitFrameAbs);
                    int len = splitList.Count;
                    for (int i = 0; i < len; i++)
                    {
                        // Each part is named after the chosen file plus "_start_end". For example,
                        // out.vmd with frames 0 to 2997 becomes out_0_2997.vmd in the same folder.
                        String filePath = Path.GetDirectoryName(path) + @"\" +
                                    Path.GetFileNameWithoutExtension(path) +
                                    splitList[i].FrameText + ".vmd";
                        Vmd vmd = new Vmd();
                        vmd.ModelName = m_appName;
                        vmd.SkinList.Clear();
                        vmd.SkinList.AddRange(splitList[i].SplitSkinList);
                        File.WriteAllBytes(filePath, vmd.ToBytes());
                    }
                }
                else
                {
                    Vmd vmd = new Vmd();
                    vmd.ModelName = m_appName;
                    vmd.SkinList.Clear();
                    vmd.SkinList.AddRange(motionList);
                    File.WriteAllBytes(path, vmd.ToBytes());
                }
                final_flag = true;
            }
            catch (Exception)
            {
                return final_flag;
            }

            return final_flag;
        }

        /// <summary>
        /// GUI→内部データ
        /// </summary>
        /// <returns></returns>
        protected bool GetParameter()
        {
            // Each field that fails to parse throws an Exception whose message is that field's
            // label. The single catch shows the label plus messageEnd and returns false, so later
            // fields keep their old values.
            bool flag = false;
            const string messageEnd = " の入力が正しくありません.確認してください.";

            try
            {
                double swap;
                try
                {
                    m_bandCount = int.Parse(txtBandCount.Text);
                    if (m_bandCount <= 0)
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    // The band count must be a positive integer, because it sizes the band axis
                    // and every band vector.
                    throw new Exception("バンド数");
                }
                try
                {
                    m_frameSkip = int.Parse(cmbFrameSkip.Text);
                    if (m_frameSkip < 0)
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    throw new Exception("フレームスキップ");
                }

                try
                {
                    m_autoRange = chkAutoRange.Checked;
                }
                catch
                {
                    throw new Exception("スペクトル範囲設定");
                }

                // Automatic range does not measure the data, because it always uses the two
                // default bounds.
                if (!m_autoRange)
                {
                    try
                    {
                        m_rangeMin = double.Parse(txtRangeMin.Text);
                    }
                    catch
                    {
                        throw new Exception("スペクトル範囲");
                    }
                    try
                    {
                        m_rangeMax = double.Parse(txtRangeMax.Text);
                    }
                    catch
                    {
                        throw new Exception("スペクトル範囲");
                    }

                    //スペクトル範囲の反転に対応
                    if (m_rangeMax < m_rangeMin)
                    {
                        // A reversed manual range, such as 10 to -30, is swapped into -30 to 10 so
                        // that min ≤ max holds downstream.
                        swap = m_rangeMin;
                        m_rangeMin = m_rangeMax;
                        m_rangeMax = swap;
                    }
                }
                else
                {
                    m_rangeMin = DefaultRangeMin;
                    m_rangeMax = DefaultRangeMax;
                }

                try
                {
                    m_revFlag = chkReverse.Checked;
                }
                catch
                {
                    throw new Exception("反転");
                }

                try
                {
                    m_logSpectrum = chkLogSpectrum.Checked;
                }
                catch
                {
                    throw new Exception("対数スペクトル");
                }
                try
                {
                    m_logAxis = chkLogAxis.Checked;
                }
                catch
                {
                    throw new Exception("対数軸");
                }
                try
                {
                    m_skinName = txtSkinName.Text;
                }
                catch
                {
                    throw new Exception("表情設定");
                }
                // The range is entered in decibels. Without the log spectrum, values are compared
                // as plain magnitudes, so the bounds are converted once here.
                if (!m_logSpectrum)
                {
                    ChangeNonLogRange(ref m_rangeMin, ref m_rangeMax);
                }

                try
                {
                    m_splitFrameAbs = rdFrame1_Absolute.Checked;
                }
                catch
                {
                    throw new Exception("分割フーレム形式");
                }
                try
                {
                    // The split limit and the chunk size must both be positive. A chunk size of 0
                    // would make SplitVmdSkin compute a chunk end before its start.
                    m_splitLimit = int.Parse(txtMaxKeyCount.Text);
                    if (m_splitLimit <= 0)
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    throw new Exception("限界キー数");
                }
                try
                {
                    m_splitCount = int.Parse(txtSplitKeyCount.Text);
                    if (m_splitCount <= 0)
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    throw new Exception("分割キー数");
                }
                flag = true;
            }
            catch (Exception e)
            {
                // For example, a non-numeric band count shows "バンド数" followed by messageEnd.
                MessageBox.Show(e.Message + messageEnd, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return flag;
        }


        /// <summary>
        /// バンド軸の作成
        /// </summary>
        /// <param name="bandCount"></param>
        /// <param name="fs"></param>
        /// <param name="logAxis"></param>
        /// <returns></returns>
        protected double[] CreateBandAxis(int bandCount, double fs, bool logAxis)
        {
            // Returns bandCount frequencies in Hz that run up to the Nyquist frequency fs/2,
            // spaced either geometrically or evenly.
            int len = bandCount;
            double[] axis = new double[len];
            double bandWidth;
            if (logAxis)
            {
                // The ratio is (fs/2)^(1/len), so axis[i] = ratio^(i+1) and the last band lands
                // exactly on fs/2. With 44100 Hz and 15 bands the ratio is about 1.948, giving
                // about 1.95 Hz, 3.8 Hz, and so on up to 22050 Hz.
                bandWidth = Math.Pow((fs / 2), (1 / (double)len));
                axis[0] = bandWidth;
                for (int i = 1; i < len; i++)
                {
                    axis[i] = axis[i - 1] * bandWidth;
                }
            }
            else
            {
                // With 44100 Hz and 15 bands the step is 1470 Hz, so the bands are 0, 1470, and so
                // on up to 20580 Hz. The first band starts at 0 Hz, and the last stays below fs/2.
                bandWidth = fs / (len * 2);
                for (int i = 0; i < len; i++)
                {
                    axis[i] = bandWidth * i;
                }
            }
            return axis;
        }

        /// <summary>
        /// リニア軸の作成
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        protected double[] CreateLinearAxis(double fs, int size)
        {
            // Only the lower half of the FFT bins is covered. With fs 44100 and size 1024 the
            // spacing is about 43.07 Hz, and the top entry is about 22006 Hz.
            int len = size / 2;
            double[] axis = new double[len];
            double width = fs / size;
            for (int i = 0; i < len; i++)
            {
                axis[i] = width * i;
            }
            return axis;
        }

        /// <summary>
        /// データの取得
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="pos"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        protected double[] GetBufferData(NormalizeSoundBuffer buf, int pos, int size)
        {
            // Copies size samples starting at pos. Any index outside the buffer reads as 0, so the
            // last window of the file is zero-padded to full length.
            double[] signal = new double[size];
            int bufLen = buf.Buffer.Length;
            //signal
            for (int n = 0; n < size; n++)
            {
                int position = pos + n;
                if (position < 0 || bufLen <= position)
                {
                    signal[n] = 0;
                    continue;
                }
                signal[n] = buf.Buffer[position];
            }
            return signal;
        }

        /// <summary>
        /// 全て０か
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected bool IsZeroBuffer(double[] data)
        {
            // The check uses exact comparison, so a single nonzero sample makes the window count
            // as sound.
            int len = data.Length;
            for (int i = 0; i < len; i++)
            {
                if (data[i] != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 対数デシベルと→振幅　変換
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        protected void ChangeNonLogRange(ref double min, ref double max)
        {
            // This converts decibels to amplitude as 10^(dB/20). For example, -30 dB becomes about
            // 0.0316 and 10 dB becomes about 3.16.
            min = Math.Pow(10, min / 20);
            max = Math.Pow(10, max / 20);
        }

        /// <summary>
        /// Reads the whole file, slides a window of m_fftSize samples by the frame hop, and appends
        /// one band vector per step to m_bandSpectList. The step count is ceil(bufLen / hop).
        /// </summary>
        protected void CreateBandSpectrumList()
        {
            // The full sample data is needed before Buffer.Length can bound the loop.
            m_buf.ReadAll();
            double fs = m_buf.DxBuffer.Format.SamplesPerSecond;
            // With 44100 Hz, 30 fps and a frame skip of 2, each step is 4410 samples, which equals
            // 3 motion frames.
            double frameMoveSize = GetFrameMoveSize(fs, m_fps, m_frameSkip);

            //処理の変数
            m_linearAxis = CreateLinearAxis(fs, m_fftSize);
            // Both axes depend on settings and the sample rate, so they are rebuilt for each save
            // before any band is sampled.
            m_bandAxis = CreateBandAxis(m_bandCount, fs, m_logAxis);

            m_bandSpectList.Clear();

            CommonLib.MathProc.FFT fft = new CommonLib.MathProc.FFT(m_fftSize);
            int bufLen = m_buf.Buffer.Length;
            // The offset is a double so that a fractional hop does not drift, and it is truncated
            // to int only when the window is read.
            for (double offset = 0; offset < bufLen; offset += frameMoveSize)
            {
                double[] signal = GetBufferData(m_buf, (int)offset, m_fftSize);
                // A silent window skips the FFT, and every band gets m_rangeMin, which
                // BandSpectrumListToMotion maps to 0 (or to 1 when reversed).
                if (IsZeroBuffer(signal))
                {

                    //全部０だと色が飽和するので
                    double[] dummy = new double[m_bandCount];
                    int len = dummy.Length;
                    for (int i = 0; i < len; i++)
                    {
                        dummy[i] = m_rangeMin;
                    }
                    m_bandSpectList.Add(dummy);
                    continue;
                }

                // Translation runs on the window, and Absolute then provides the magnitude
                // spectrum that the bands are sampled from.
                fft.Translation(signal);
                double[] spectrum = fft.Absolute();

                double[] bandSpect = GetBandSpectrum(spectrum);

                m_bandSpectList.Add(bandSpect);

            }
        }

        /// <summary>
        /// フーレム移動量の決定
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="fps"></param>
        /// <param name="frameSkip"></param>
        /// <returns></returns>
        protected double GetFrameMoveSize(double fs, int fps, int frameSkip)
        {
            // Returns the hop in samples as fs × (skip+1) / fps. With skip 0 at 44100 Hz and 30
            // fps, the hop is 1470 samples, one per frame.
            return fs * (frameSkip + 1) / fps;
        }


        /// <summary>
        /// バンドスペクトルに変換
        /// </summary>
        /// <param name="spectrum"></param>
        /// <returns></returns>
        protected double[] GetBandSpectrum(double[] spectrum)
        {
            // When this is on, the values are in the scale that ConvertLogScale produces and are
            // compared against the decibel range. When it is off, GetParameter has already
            // converted the range to amplitude.
            if (m_logSpectrum)
            {
                spectrum = CommonLib.MathProc.FFT.ConvertLogScale(spectrum);
            }

            // Built from the linear bin frequencies paired with the spectrum values, then indexed
            // by each band frequency to read that band's level.
            Linear linear = new Linear(m_linearAxis, spectrum);

            int BandCount = m_bandCount;
            double[] bandSpect = new double[BandCount];
            for (int i = 0; i < BandCount; i++)
            {
                bandSpect[i] = linear[m_bandAxis[i]];
            }
            return bandSpect;
        }

        /// <summary>
        /// Emits one key per band per step, in frame-major order: every band for one frame comes
        /// before the next frame. SplitVmdSkin relies on this order.
        /// </summary>
        protected List<VmdData.VmdSkin> BandSpectrumListToMotion()
        {
            List<VmdData.VmdSkin> motionList = new List<VmdData.VmdSkin>();

            int bandCount = m_bandCount;
            string[] names = new string[bandCount];
            for (int i = 0; i < bandCount; i++)
            {
                // Band names are numbered from 1, so "band" with 15 bands gives band1 to band15.
                names[i] = m_skinName + (i + 1).ToString();
            }

            // Keys advance by skip+1 frames per step, which matches the sample hop. With skip 2
            // the frames are 0, 3, 6, and so on.
            int interval = m_frameSkip + 1;
            int frame = 0;

            //値
            LinearInterpolation value = new LinearInterpolation(m_rangeMin, 0, m_rangeMax, 1);
            int len = m_bandSpectList.Count;
            for (int i = 0; i < len; i++)
            {
                double[] bandData = m_bandSpectList[i];
                for (int j = 0; j < bandCount; j++)
                {
                    VmdData.VmdSkin skin = new VmdData.VmdSkin();
                    skin.Name = names[j];
                    skin.FrameIndex = frame;
                    double val = bandData[j];

                    //範囲外のもの
                    if (val <= m_rangeMin)
                    {
                        // Out-of-range values are clamped instead of interpolated. With -30 to 10,
                        // a value of -35 gives 0 and a value of 12 gives 1.
                        skin.Value = 0.0f;
                    }
                    else if (m_rangeMax <= val)
                    {
                        skin.Value = 1.0f;
                    }
                    else
                    {
                        skin.Value = (float)value.Get(val);
                    }

                    //反転の場合
                    if (m_revFlag)
                    {
                        // The reversal comes after clamping, so every result stays in 0..1. For
                        // example, 0.25 becomes 0.75.
                        skin.Value = 1.0f - skin.Value;
                    }
                    motionList.Add(skin);
                }
                frame += interval;
            }
            return motionList;
        }

        //--------------------------------------

        internal struct VmdSkinSplitData
        {
            /// <summary>
            /// These are the keys of one chunk. Their FrameIndex values are shifted by StartFrame
            /// when relative frames are chosen.
            /// </summary>
            public List<VmdSkin> SplitSkinList;
            public int StartFrame;
            public int EndFrame;

            /// <summary>
            /// Used as a file name suffix. StartFrame 0 and EndFrame 2997 give "_0_2997", which
            /// uses absolute frames even in relative mode.
            /// </summary>
            public string FrameText
            {
                get { return "_" + StartFrame.ToString() + "_" + EndFrame.ToString(); }
            }
        }

        /// <summary>
        /// Cuts the frame-ordered key list into chunks of about splitCount keys. Each chunk
        /// boundary is moved forward so that every key of its last frame stays in the same chunk.
        /// In relative mode each chunk's frames are rebased to start at 0.
        /// </summary>
        public List<VmdSkinSplitData> SplitVmdSkin(List<VmdSkin> skinList, int splitCount, bool absoluteFrame)
        {
            List<VmdSkinSplitData> splitList = new List<VmdSkinSplitData>();
            int len = skinList.Count;
            int lastCount = len - 1;

            int first_frame = 0;
            // first_frame is used as the list index where the current chunk starts.
            // BandSpectrumListToMotion always puts 0 in the first key's FrameIndex, so the first
            // chunk starts at index 0.
            if (0 < len)
            {
                first_frame = skinList[0].FrameIndex;
            }

            //start-endの代用
            int es = first_frame + splitCount - 1;

            // The loop body reads skinList before any test, so the list must hold at least one
            // key. SaveMotion calls this only when the count has reached a positive limit.
            do
            {
                //エラー回避
                int end = Math.Min(es, lastCount);

                // These are frame numbers, not indices, and they are stored as the chunk's
                // absolute frame span.
                int start_frame = skinList[first_frame].FrameIndex;
                int end_frame = skinList[end].FrameIndex;

                //フレームが同じで途中で分割されている時の対策
                int count = end + 1;
                // If every key up to the list's end shares end_frame, no break happens. In that
                // case the chunk runs to the end of the list.
                for (; count < len; count++)
                {
                    // Moves end forward to the last key that shares end_frame. With 15 bands and a
                    // chunk size of 15001, end is index 15000 at frame 3000 and moves to 15014,
                    // because index 15015 is at frame 3003.
                    if (skinList[count].FrameIndex > end_frame)
                    {
                        end_frame = skinList[count - 1].FrameIndex;
                        end = count - 1;
                        break;
                    }
                }
                // This is reached when no later frame was found, so the chunk takes the rest of
                // the list.
                if (count == len)
                {
                    end = lastCount;
                }

                //分割
                List<VmdSkin> splitSkin = new List<VmdSkin>();
                for (count = first_frame; count <= end; count++)
                {
                    VmdData.VmdSkin skin = (VmdData.VmdSkin)skinList[count].Clone();
                    // Keys pass through Clone before the relative shift is applied.
                    if (!absoluteFrame)
                    {
                        //相対フレームの場合
                        skin.FrameIndex -= start_frame;
                    }
                    splitSkin.Add(skin);
                }

                //データの追加
                VmdSkinSplitData splitData = new VmdSkinSplitData();
                splitData.SplitSkinList = splitSkin;
                splitData.StartFrame = start_frame;
                splitData.EndFrame = end_frame;
                splitList.Add(splitData);

                //次のフレームの決定
                first_frame = end + 1;

                // The next chunk starts right after the extended end. The loop stops once that
                // start index passes the last key.
                es = first_frame + splitCount - 1;

                //終了判定
            }
            while (first_frame <= lastCount);

            // Chunks are returned in frame order, and they partition the keys with no gap and no
            // overlap.
            return splitList;
        }
    }
}
