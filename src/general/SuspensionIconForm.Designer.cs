namespace general
{
    partial class SuspensionIconForm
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
            this.buttonSubRight = new System.Windows.Forms.Button();
            this.buttonAddRight = new System.Windows.Forms.Button();
            this.buttonAddLeft = new System.Windows.Forms.Button();
            this.buttonSubLeft = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonSubRight
            // 
            this.buttonSubRight.Location = new System.Drawing.Point(93, 12);
            this.buttonSubRight.Name = "buttonSubRight";
            this.buttonSubRight.Size = new System.Drawing.Size(34, 50);
            this.buttonSubRight.TabIndex = 0;
            this.buttonSubRight.Text = "□-";
            this.buttonSubRight.UseVisualStyleBackColor = true;
            this.buttonSubRight.Click += new System.EventHandler(this.buttonSubRight_Click);
            // 
            // buttonAddRight
            // 
            this.buttonAddRight.Location = new System.Drawing.Point(134, 12);
            this.buttonAddRight.Name = "buttonAddRight";
            this.buttonAddRight.Size = new System.Drawing.Size(34, 50);
            this.buttonAddRight.TabIndex = 1;
            this.buttonAddRight.Text = "□+";
            this.buttonAddRight.UseVisualStyleBackColor = true;
            this.buttonAddRight.Click += new System.EventHandler(this.buttonAddRight_Click);
            // 
            // buttonAddLeft
            // 
            this.buttonAddLeft.Location = new System.Drawing.Point(52, 12);
            this.buttonAddLeft.Name = "buttonAddLeft";
            this.buttonAddLeft.Size = new System.Drawing.Size(34, 50);
            this.buttonAddLeft.TabIndex = 3;
            this.buttonAddLeft.Text = "+□";
            this.buttonAddLeft.UseVisualStyleBackColor = true;
            this.buttonAddLeft.Click += new System.EventHandler(this.buttonAddLeft_Click);
            // 
            // buttonSubLeft
            // 
            this.buttonSubLeft.Location = new System.Drawing.Point(11, 12);
            this.buttonSubLeft.Name = "buttonSubLeft";
            this.buttonSubLeft.Size = new System.Drawing.Size(34, 50);
            this.buttonSubLeft.TabIndex = 2;
            this.buttonSubLeft.Text = "-□";
            this.buttonSubLeft.UseVisualStyleBackColor = true;
            this.buttonSubLeft.Click += new System.EventHandler(this.buttonSubLeft_Click);
            // 
            // SuspensionIconForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(175, 71);
            this.Controls.Add(this.buttonAddLeft);
            this.Controls.Add(this.buttonSubLeft);
            this.Controls.Add(this.buttonAddRight);
            this.Controls.Add(this.buttonSubRight);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SuspensionIconForm";
            this.Text = "SuspensionIconForm";
            this.Load += new System.EventHandler(this.SuspensionIconForm_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonSubRight;
        private System.Windows.Forms.Button buttonAddRight;
        private System.Windows.Forms.Button buttonAddLeft;
        private System.Windows.Forms.Button buttonSubLeft;
    }
}
