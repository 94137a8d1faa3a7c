namespace yw_wirlesssdk
{
    partial class FormConfig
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
            this.btScan3 = new System.Windows.Forms.Button();
            this.btScan2 = new System.Windows.Forms.Button();
            this.cBCom3 = new System.Windows.Forms.ComboBox();
            this.cBCom2 = new System.Windows.Forms.ComboBox();
            this.cBCom1 = new System.Windows.Forms.ComboBox();
            this.cBCom0 = new System.Windows.Forms.ComboBox();
            this.label25 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.textBoxMain = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.rbFront = new System.Windows.Forms.RadioButton();
            this.rbBack = new System.Windows.Forms.RadioButton();
            this.llState = new System.Windows.Forms.Label();
            this.rBTcp = new System.Windows.Forms.RadioButton();
            this.rBUDP = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btScan1 = new CMControls.RoundButtons.RoundButton();
            this.btScan0 = new CMControls.RoundButtons.RoundButton();
            this.btClose = new CMControls.RoundButtons.RoundButton();
            this.btFindReceive = new CMControls.RoundButtons.RoundButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btScan3
            // 
            this.btScan3.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.btScan3.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btScan3.Location = new System.Drawing.Point(378, 270);
            this.btScan3.Name = "btScan3";
            this.btScan3.Size = new System.Drawing.Size(87, 48);
            this.btScan3.TabIndex = 377;
            this.btScan3.Text = "扫描";
            this.btScan3.UseVisualStyleBackColor = false;
            this.btScan3.Visible = false;
            // 
            // btScan2
            // 
            this.btScan2.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.btScan2.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btScan2.Location = new System.Drawing.Point(378, 216);
            this.btScan2.Name = "btScan2";
            this.btScan2.Size = new System.Drawing.Size(87, 48);
            this.btScan2.TabIndex = 376;
            this.btScan2.Text = "扫描";
            this.btScan2.UseVisualStyleBackColor = false;
            this.btScan2.Visible = false;
            // 
            // cBCom3
            // 
            this.cBCom3.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cBCom3.FormattingEnabled = true;
            this.cBCom3.Location = new System.Drawing.Point(106, 284);
            this.cBCom3.Name = "cBCom3";
            this.cBCom3.Size = new System.Drawing.Size(247, 22);
            this.cBCom3.TabIndex = 373;
            this.cBCom3.Visible = false;
            // 
            // cBCom2
            // 
            this.cBCom2.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cBCom2.FormattingEnabled = true;
            this.cBCom2.Location = new System.Drawing.Point(106, 230);
            this.cBCom2.Name = "cBCom2";
            this.cBCom2.Size = new System.Drawing.Size(247, 22);
            this.cBCom2.TabIndex = 372;
            this.cBCom2.Visible = false;
            // 
            // cBCom1
            // 
            this.cBCom1.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cBCom1.FormattingEnabled = true;
            this.cBCom1.Location = new System.Drawing.Point(86, 97);
            this.cBCom1.Name = "cBCom1";
            this.cBCom1.Size = new System.Drawing.Size(267, 22);
            this.cBCom1.TabIndex = 371;
            // 
            // cBCom0
            // 
            this.cBCom0.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cBCom0.FormattingEnabled = true;
            this.cBCom0.Location = new System.Drawing.Point(86, 56);
            this.cBCom0.Name = "cBCom0";
            this.cBCom0.Size = new System.Drawing.Size(267, 22);
            this.cBCom0.TabIndex = 370;
            // 
            // label25
            // 
            this.label25.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label25.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label25.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label25.Location = new System.Drawing.Point(17, 287);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(79, 19);
            this.label25.TabIndex = 369;
            this.label25.Text = "接收器4";
            this.label25.Visible = false;
            // 
            // label24
            // 
            this.label24.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label24.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label24.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label24.Location = new System.Drawing.Point(17, 232);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(79, 19);
            this.label24.TabIndex = 368;
            this.label24.Text = "接收器3";
            this.label24.Visible = false;
            // 
            // label23
            // 
            this.label23.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label23.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label23.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label23.Location = new System.Drawing.Point(6, 99);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(79, 19);
            this.label23.TabIndex = 367;
            this.label23.Text = "接收器2";
            // 
            // label22
            // 
            this.label22.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label22.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label22.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label22.Location = new System.Drawing.Point(6, 59);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(79, 19);
            this.label22.TabIndex = 366;
            this.label22.Text = "接收器1";
            // 
            // textBoxMain
            // 
            this.textBoxMain.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.textBoxMain.Location = new System.Drawing.Point(7, 190);
            this.textBoxMain.Multiline = true;
            this.textBoxMain.Name = "textBoxMain";
            this.textBoxMain.Size = new System.Drawing.Size(346, 412);
            this.textBoxMain.TabIndex = 378;
            // 
            // textBox2
            // 
            this.textBox2.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.textBox2.Location = new System.Drawing.Point(351, 190);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(115, 412);
            this.textBox2.TabIndex = 381;
            // 
            // rbFront
            // 
            this.rbFront.AutoSize = true;
            this.rbFront.Checked = true;
            this.rbFront.Location = new System.Drawing.Point(9, 14);
            this.rbFront.Name = "rbFront";
            this.rbFront.Size = new System.Drawing.Size(102, 20);
            this.rbFront.TabIndex = 382;
            this.rbFront.TabStop = true;
            this.rbFront.Text = "Channel1-8";
            this.rbFront.UseVisualStyleBackColor = true;
            // 
            // rbBack
            // 
            this.rbBack.AutoSize = true;
            this.rbBack.Location = new System.Drawing.Point(139, 14);
            this.rbBack.Name = "rbBack";
            this.rbBack.Size = new System.Drawing.Size(109, 20);
            this.rbBack.TabIndex = 383;
            this.rbBack.Text = "Channel9-16";
            this.rbBack.UseVisualStyleBackColor = true;
            // 
            // llState
            // 
            this.llState.AutoSize = true;
            this.llState.ForeColor = System.Drawing.Color.White;
            this.llState.Location = new System.Drawing.Point(4, 148);
            this.llState.Name = "llState";
            this.llState.Size = new System.Drawing.Size(77, 14);
            this.llState.TabIndex = 387;
            this.llState.Text = "扫描状态：";
            // 
            // rBTcp
            // 
            this.rBTcp.AutoSize = true;
            this.rBTcp.Location = new System.Drawing.Point(40, 13);
            this.rBTcp.Name = "rBTcp";
            this.rBTcp.Size = new System.Drawing.Size(53, 20);
            this.rBTcp.TabIndex = 392;
            this.rBTcp.TabStop = true;
            this.rBTcp.Text = "TCP";
            this.rBTcp.UseVisualStyleBackColor = true;
            this.rBTcp.CheckedChanged += new System.EventHandler(this.rBTcp_CheckedChanged);
            // 
            // rBUDP
            // 
            this.rBUDP.AutoSize = true;
            this.rBUDP.Location = new System.Drawing.Point(101, 13);
            this.rBUDP.Name = "rBUDP";
            this.rBUDP.Size = new System.Drawing.Size(53, 20);
            this.rBUDP.TabIndex = 393;
            this.rBUDP.TabStop = true;
            this.rBUDP.Text = "UDP";
            this.rBUDP.UseVisualStyleBackColor = true;
            this.rBUDP.CheckedChanged += new System.EventHandler(this.rBUDP_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rBTcp);
            this.groupBox1.Controls.Add(this.rBUDP);
            this.groupBox1.Location = new System.Drawing.Point(263, 132);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(200, 40);
            this.groupBox1.TabIndex = 394;
            this.groupBox1.TabStop = false;
            // 
            // btScan1
            // 
            this.btScan1.ControlState = CMControls.RoundButtons.ControlState.Normal;
            this.btScan1.FlatAppearance.BorderSize = 0;
            this.btScan1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btScan1.ForeColor = System.Drawing.Color.White;
            this.btScan1.Location = new System.Drawing.Point(378, 89);
            this.btScan1.Name = "btScan1";
            this.btScan1.NormalColor = System.Drawing.Color.DodgerBlue;
            this.btScan1.Radius = 10;
            this.btScan1.Size = new System.Drawing.Size(88, 36);
            this.btScan1.TabIndex = 391;
            this.btScan1.Text = "扫描传感器";
            this.btScan1.UseVisualStyleBackColor = true;
            this.btScan1.Click += new System.EventHandler(this.btScan1_Click);
            // 
            // btScan0
            // 
            this.btScan0.ControlState = CMControls.RoundButtons.ControlState.Normal;
            this.btScan0.FlatAppearance.BorderSize = 0;
            this.btScan0.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btScan0.ForeColor = System.Drawing.Color.White;
            this.btScan0.Location = new System.Drawing.Point(377, 48);
            this.btScan0.Name = "btScan0";
            this.btScan0.NormalColor = System.Drawing.Color.DodgerBlue;
            this.btScan0.Radius = 10;
            this.btScan0.Size = new System.Drawing.Size(88, 36);
            this.btScan0.TabIndex = 390;
            this.btScan0.Text = "扫描传感器";
            this.btScan0.UseVisualStyleBackColor = true;
            this.btScan0.Click += new System.EventHandler(this.btScan0_Click);
            // 
            // btClose
            // 
            this.btClose.ControlState = CMControls.RoundButtons.ControlState.Normal;
            this.btClose.FlatAppearance.BorderSize = 0;
            this.btClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btClose.ForeColor = System.Drawing.Color.White;
            this.btClose.Location = new System.Drawing.Point(377, 8);
            this.btClose.Name = "btClose";
            this.btClose.NormalColor = System.Drawing.Color.DodgerBlue;
            this.btClose.Radius = 10;
            this.btClose.Size = new System.Drawing.Size(88, 36);
            this.btClose.TabIndex = 389;
            this.btClose.Text = "关闭";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // btFindReceive
            // 
            this.btFindReceive.ControlState = CMControls.RoundButtons.ControlState.Normal;
            this.btFindReceive.FlatAppearance.BorderSize = 0;
            this.btFindReceive.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btFindReceive.ForeColor = System.Drawing.Color.White;
            this.btFindReceive.Location = new System.Drawing.Point(265, 8);
            this.btFindReceive.Name = "btFindReceive";
            this.btFindReceive.NormalColor = System.Drawing.Color.DodgerBlue;
            this.btFindReceive.Radius = 10;
            this.btFindReceive.Size = new System.Drawing.Size(88, 36);
            this.btFindReceive.TabIndex = 388;
            this.btFindReceive.Text = "查找接收器";
            this.btFindReceive.UseVisualStyleBackColor = true;
            this.btFindReceive.Click += new System.EventHandler(this.btFindReceive_Click);
            // 
            // FormConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ClientSize = new System.Drawing.Size(470, 601);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btScan1);
            this.Controls.Add(this.btScan0);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btFindReceive);
            this.Controls.Add(this.textBoxMain);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.llState);
            this.Controls.Add(this.rbBack);
            this.Controls.Add(this.rbFront);
            this.Controls.Add(this.btScan3);
            this.Controls.Add(this.btScan2);
            this.Controls.Add(this.cBCom3);
            this.Controls.Add(this.cBCom2);
            this.Controls.Add(this.cBCom1);
            this.Controls.Add(this.cBCom0);
            this.Controls.Add(this.label25);
            this.Controls.Add(this.label24);
            this.Controls.Add(this.label23);
            this.Controls.Add(this.label22);
            this.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Name = "FormConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "扫描传感器";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormConfig_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormConfig_FormClosed);
            this.Load += new System.EventHandler(this.FormConfig_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btScan3;
        private System.Windows.Forms.Button btScan2;
        private System.Windows.Forms.ComboBox cBCom3;
        private System.Windows.Forms.ComboBox cBCom2;
        private System.Windows.Forms.ComboBox cBCom1;
        private System.Windows.Forms.ComboBox cBCom0;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox textBoxMain;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.RadioButton rbFront;
        private System.Windows.Forms.RadioButton rbBack;
        private System.Windows.Forms.Label llState;
        private CMControls.RoundButtons.RoundButton btFindReceive;
        private CMControls.RoundButtons.RoundButton btClose;
        private CMControls.RoundButtons.RoundButton btScan0;
        private CMControls.RoundButtons.RoundButton btScan1;
        private System.Windows.Forms.RadioButton rBTcp;
        private System.Windows.Forms.RadioButton rBUDP;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
