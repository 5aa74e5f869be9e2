namespace BELVIREN
{
    partial class Belviren_Config_Application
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
            this.label_network_interface = new System.Windows.Forms.Label();
            this.combo_network_interface = new System.Windows.Forms.ComboBox();
            this.text_log = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label_network_interface
            // 
            this.label_network_interface.AutoSize = true;
            this.label_network_interface.Location = new System.Drawing.Point(12, 15);
            this.label_network_interface.Name = "label_network_interface";
            this.label_network_interface.Size = new System.Drawing.Size(52, 13);
            this.label_network_interface.TabIndex = 0;
            this.label_network_interface.Text = "Interface";
            // 
            // combo_network_interface
            // 
            this.combo_network_interface.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.combo_network_interface.FormattingEnabled = true;
            this.combo_network_interface.Location = new System.Drawing.Point(80, 12);
            this.combo_network_interface.Name = "combo_network_interface";
            this.combo_network_interface.Size = new System.Drawing.Size(400, 21);
            this.combo_network_interface.TabIndex = 1;
            this.combo_network_interface.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.combo_network_interface_Format);
            // 
            // text_log
            // 
            this.text_log.Location = new System.Drawing.Point(12, 360);
            this.text_log.Multiline = true;
            this.text_log.Name = "text_log";
            this.text_log.ReadOnly = true;
            this.text_log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.text_log.Size = new System.Drawing.Size(760, 190);
            this.text_log.TabIndex = 2;
            // 
            // Belviren_Config_Application
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.text_log);
            this.Controls.Add(this.combo_network_interface);
            this.Controls.Add(this.label_network_interface);
            this.Name = "Belviren_Config_Application";
            this.Text = "PLC Network Config";
            this.Load += new System.EventHandler(this.Belviren_Config_Application_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_network_interface;
        private System.Windows.Forms.ComboBox combo_network_interface;
        private System.Windows.Forms.TextBox text_log;
    }
}
