namespace yw_wirlesssdk
{
    partial class FormMain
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btClose = new System.Windows.Forms.Button();
            this.btConfig = new System.Windows.Forms.Button();
            this.ucSensorState1 = new EmgServer.Wireless.UCSensorState();
            this.lbCurrentStateForDataTransmission = new System.Windows.Forms.Label();
            this.gBFilter = new System.Windows.Forms.GroupBox();
            this.btConfirmFilter = new CMControls.RoundButtons.RoundButton();
            this.label9 = new System.Windows.Forms.Label();
            this.cBChannelNoForFilter = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.numericUpDownFc2 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownFc1 = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.numericUpDownButterN = new System.Windows.Forms.NumericUpDown();
            this.cBFilterType = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lbCurrentStateForNetwork = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.llInfo = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.gBFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFc2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFc1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownButterN)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btClose);
            this.groupBox1.Controls.Add(this.btConfig);
            this.groupBox1.Controls.Add(this.ucSensorState1);
            this.groupBox1.Controls.Add(this.lbCurrentStateForDataTransmission);
            this.groupBox1.Controls.Add(this.gBFilter);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.lbCurrentStateForNetwork);
            this.groupBox1.Location = new System.Drawing.Point(1, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(335, 481);
            this.groupBox1.TabIndex = 538;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "EMG SDK Contol";
            // 
            // btClose
            // 
            this.btClose.AutoSize = true;
            this.btClose.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.btClose.Font = new System.Drawing.Font("宋体", 26F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btClose.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.btClose.Location = new System.Drawing.Point(293, 9);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(36, 36);
            this.btClose.TabIndex = 539;
            this.btClose.Text = "X";
            this.btClose.UseVisualStyleBackColor = false;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // btConfig
            // 
            this.btConfig.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.btConfig.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btConfig.BackgroundImage")));
            this.btConfig.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btConfig.Location = new System.Drawing.Point(247, 9);
            this.btConfig.Name = "btConfig";
            this.btConfig.Size = new System.Drawing.Size(36, 36);
            this.btConfig.TabIndex = 637;
            this.btConfig.UseVisualStyleBackColor = false;
            this.btConfig.Click += new System.EventHandler(this.btConfig_Click);
            // 
            // ucSensorState1
            // 
            this.ucSensorState1.BackColor = System.Drawing.Color.White;
            this.ucSensorState1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ucSensorState1.Location = new System.Drawing.Point(9, 46);
            this.ucSensorState1.Margin = new System.Windows.Forms.Padding(4);
            this.ucSensorState1.Name = "ucSensorState1";
            this.ucSensorState1.Size = new System.Drawing.Size(320, 320);
            this.ucSensorState1.TabIndex = 622;
            // 
            // lbCurrentStateForDataTransmission
            // 
            this.lbCurrentStateForDataTransmission.BackColor = System.Drawing.Color.Red;
            this.lbCurrentStateForDataTransmission.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.lbCurrentStateForDataTransmission.ForeColor = System.Drawing.Color.White;
            this.lbCurrentStateForDataTransmission.Location = new System.Drawing.Point(191, 370);
            this.lbCurrentStateForDataTransmission.Name = "lbCurrentStateForDataTransmission";
            this.lbCurrentStateForDataTransmission.Size = new System.Drawing.Size(138, 16);
            this.lbCurrentStateForDataTransmission.TabIndex = 562;
            this.lbCurrentStateForDataTransmission.Text = "肌电停止发送数据！";
            this.lbCurrentStateForDataTransmission.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // gBFilter
            // 
            this.gBFilter.Controls.Add(this.btConfirmFilter);
            this.gBFilter.Controls.Add(this.label9);
            this.gBFilter.Controls.Add(this.cBChannelNoForFilter);
            this.gBFilter.Controls.Add(this.label6);
            this.gBFilter.Controls.Add(this.numericUpDownFc2);
            this.gBFilter.Controls.Add(this.numericUpDownFc1);
            this.gBFilter.Controls.Add(this.label8);
            this.gBFilter.Controls.Add(this.numericUpDownButterN);
            this.gBFilter.Controls.Add(this.cBFilterType);
            this.gBFilter.Controls.Add(this.label4);
            this.gBFilter.Location = new System.Drawing.Point(9, 388);
            this.gBFilter.Name = "gBFilter";
            this.gBFilter.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.gBFilter.Size = new System.Drawing.Size(320, 88);
            this.gBFilter.TabIndex = 616;
            this.gBFilter.TabStop = false;
            // 
            // btConfirmFilter
            // 
            this.btConfirmFilter.BackColor = System.Drawing.SystemColors.ControlDark;
            this.btConfirmFilter.ControlState = CMControls.RoundButtons.ControlState.Normal;
            this.btConfirmFilter.FlatAppearance.BorderSize = 0;
            this.btConfirmFilter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btConfirmFilter.ForeColor = System.Drawing.Color.White;
            this.btConfirmFilter.Location = new System.Drawing.Point(187, 13);
            this.btConfirmFilter.Name = "btConfirmFilter";
            this.btConfirmFilter.NormalColor = System.Drawing.Color.DodgerBlue;
            this.btConfirmFilter.Radius = 10;
            this.btConfirmFilter.Size = new System.Drawing.Size(116, 23);
            this.btConfirmFilter.TabIndex = 638;
            this.btConfirmFilter.Text = "确定";
            this.btConfirmFilter.UseVisualStyleBackColor = false;
            this.btConfirmFilter.Click += new System.EventHandler(this.btConfirmFilter_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label9.Location = new System.Drawing.Point(9, 18);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(53, 12);
            this.label9.TabIndex = 605;
            this.label9.Text = "滤波通道";
            // 
            // cBChannelNoForFilter
            // 
            this.cBChannelNoForFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cBChannelNoForFilter.FormattingEnabled = true;
            this.cBChannelNoForFilter.Location = new System.Drawing.Point(74, 15);
            this.cBChannelNoForFilter.Name = "cBChannelNoForFilter";
            this.cBChannelNoForFilter.Size = new System.Drawing.Size(86, 20);
            this.cBChannelNoForFilter.TabIndex = 604;
            this.cBChannelNoForFilter.SelectedIndexChanged += new System.EventHandler(this.cBChannelNoForFilter_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(181, 69);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(17, 12);
            this.label6.TabIndex = 7;
            this.label6.Text = "—";
            // 
            // numericUpDownFc2
            // 
            this.numericUpDownFc2.Location = new System.Drawing.Point(217, 63);
            this.numericUpDownFc2.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numericUpDownFc2.Name = "numericUpDownFc2";
            this.numericUpDownFc2.Size = new System.Drawing.Size(86, 21);
            this.numericUpDownFc2.TabIndex = 6;
            this.numericUpDownFc2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // numericUpDownFc1
            // 
            this.numericUpDownFc1.Location = new System.Drawing.Point(74, 63);
            this.numericUpDownFc1.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numericUpDownFc1.Name = "numericUpDownFc1";
            this.numericUpDownFc1.Size = new System.Drawing.Size(86, 21);
            this.numericUpDownFc1.TabIndex = 5;
            this.numericUpDownFc1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(185, 39);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(29, 12);
            this.label8.TabIndex = 4;
            this.label8.Text = "阶数";
            // 
            // numericUpDownButterN
            // 
            this.numericUpDownButterN.Location = new System.Drawing.Point(217, 40);
            this.numericUpDownButterN.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownButterN.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownButterN.Name = "numericUpDownButterN";
            this.numericUpDownButterN.Size = new System.Drawing.Size(86, 21);
            this.numericUpDownButterN.TabIndex = 3;
            this.numericUpDownButterN.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numericUpDownButterN.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cBFilterType
            // 
            this.cBFilterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cBFilterType.FormattingEnabled = true;
            this.cBFilterType.Items.AddRange(new object[] {
            "低通",
            "高通",
            "带通"});
            this.cBFilterType.Location = new System.Drawing.Point(74, 39);
            this.cBFilterType.Name = "cBFilterType";
            this.cBFilterType.Size = new System.Drawing.Size(86, 20);
            this.cBFilterType.TabIndex = 2;
            this.cBFilterType.SelectedIndexChanged += new System.EventHandler(this.cBFilterType_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 42);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 12);
            this.label4.TabIndex = 0;
            this.label4.Text = "滤波方式";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(8, 372);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 539;
            this.label1.Text = "状态：";
            // 
            // lbCurrentStateForNetwork
            // 
            this.lbCurrentStateForNetwork.BackColor = System.Drawing.Color.Red;
            this.lbCurrentStateForNetwork.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.lbCurrentStateForNetwork.ForeColor = System.Drawing.Color.White;
            this.lbCurrentStateForNetwork.Location = new System.Drawing.Point(51, 370);
            this.lbCurrentStateForNetwork.Name = "lbCurrentStateForNetwork";
            this.lbCurrentStateForNetwork.Size = new System.Drawing.Size(138, 16);
            this.lbCurrentStateForNetwork.TabIndex = 537;
            this.lbCurrentStateForNetwork.Text = "肌电网络连接失败！";
            this.lbCurrentStateForNetwork.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "EMG SDK Control";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // llInfo
            // 
            this.llInfo.AutoSize = true;
            this.llInfo.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.llInfo.Location = new System.Drawing.Point(12, 492);
            this.llInfo.Name = "llInfo";
            this.llInfo.Size = new System.Drawing.Size(10, 10);
            this.llInfo.TabIndex = 620;
            this.llInfo.Text = "0";
            this.llInfo.Visible = false;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ClientSize = new System.Drawing.Size(340, 586);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.llInfo);
            this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Wireless";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gBFilter.ResumeLayout(false);
            this.gBFilter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFc2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFc1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownButterN)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lbCurrentStateForDataTransmission;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbCurrentStateForNetwork;
        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.GroupBox gBFilter;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cBChannelNoForFilter;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown numericUpDownFc2;
        private System.Windows.Forms.NumericUpDown numericUpDownFc1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numericUpDownButterN;
        private System.Windows.Forms.ComboBox cBFilterType;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.Label llInfo;
        private EmgServer.Wireless.UCSensorState ucSensorState1;
        private System.Windows.Forms.Button btConfig;
        private CMControls.RoundButtons.RoundButton btConfirmFilter;
    }
}
