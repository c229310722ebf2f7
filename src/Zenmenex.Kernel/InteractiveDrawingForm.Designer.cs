namespace Zenmenex.Kernel
{
    partial class InteractiveDrawingForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mStation = new System.Windows.Forms.TextBox();
            this.mStationLocked = new System.Windows.Forms.CheckBox();
            this.mLength = new System.Windows.Forms.TextBox();
            this.mLengthLocked = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // mStation
            // 
            this.mStation.Location = new System.Drawing.Point(12, 12);
            this.mStation.Name = "mStation";
            this.mStation.Size = new System.Drawing.Size(130, 21);
            this.mStation.TabIndex = 0;
            // 
            // mStationLocked
            // 
            this.mStationLocked.AutoSize = true;
            this.mStationLocked.Location = new System.Drawing.Point(150, 14);
            this.mStationLocked.Name = "mStationLocked";
            this.mStationLocked.Size = new System.Drawing.Size(72, 16);
            this.mStationLocked.TabIndex = 1;
            this.mStationLocked.Text = "锁定桩号";
            this.mStationLocked.UseVisualStyleBackColor = true;
            // 
            // mLength
            // 
            this.mLength.Location = new System.Drawing.Point(12, 41);
            this.mLength.Name = "mLength";
            this.mLength.Size = new System.Drawing.Size(130, 21);
            this.mLength.TabIndex = 2;
            // 
            // mLengthLocked
            // 
            this.mLengthLocked.AutoSize = true;
            this.mLengthLocked.Location = new System.Drawing.Point(150, 43);
            this.mLengthLocked.Name = "mLengthLocked";
            this.mLengthLocked.Size = new System.Drawing.Size(72, 16);
            this.mLengthLocked.TabIndex = 3;
            this.mLengthLocked.Text = "锁定长度";
            this.mLengthLocked.UseVisualStyleBackColor = true;
            // 
            // InteractiveDrawingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(234, 74);
            this.Controls.Add(this.mStation);
            this.Controls.Add(this.mStationLocked);
            this.Controls.Add(this.mLength);
            this.Controls.Add(this.mLengthLocked);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InteractiveDrawingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "交互绘制";
            this.Load += new System.EventHandler(this.InteractiveDrawingForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.TextBox mStation;
        public System.Windows.Forms.CheckBox mStationLocked;
        public System.Windows.Forms.TextBox mLength;
        public System.Windows.Forms.CheckBox mLengthLocked;
    }
}
