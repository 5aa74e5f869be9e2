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
            this.button_read = new System.Windows.Forms.Button();
            this.tree_network = new System.Windows.Forms.TreeView();
            this.label_command = new System.Windows.Forms.Label();
            this.combo_command = new System.Windows.Forms.ComboBox();
            this.label_cco_role = new System.Windows.Forms.Label();
            this.combo_cco_role = new System.Windows.Forms.ComboBox();
            this.label_wait_time = new System.Windows.Forms.Label();
            this.combo_wait_time = new System.Windows.Forms.ComboBox();
            this.label_pass_phrase = new System.Windows.Forms.Label();
            this.text_pass_phrase = new System.Windows.Forms.TextBox();
            this.button_write = new System.Windows.Forms.Button();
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
            this.combo_network_interface.Size = new System.Drawing.Size(360, 21);
            this.combo_network_interface.TabIndex = 1;
            this.combo_network_interface.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.combo_network_interface_Format);
            // 
            // button_read
            // 
            this.button_read.Location = new System.Drawing.Point(450, 10);
            this.button_read.Name = "button_read";
            this.button_read.Size = new System.Drawing.Size(75, 23);
            this.button_read.TabIndex = 2;
            this.button_read.Text = "Read";
            this.button_read.UseVisualStyleBackColor = true;
            this.button_read.Click += new System.EventHandler(this.button_read_Click);
            // 
            // tree_network
            // 
            this.tree_network.HideSelection = false;
            this.tree_network.Location = new System.Drawing.Point(12, 75);
            this.tree_network.Name = "tree_network";
            this.tree_network.Size = new System.Drawing.Size(1156, 300);
            this.tree_network.TabIndex = 3;
            // 
            // text_log
            // 
            this.text_log.Location = new System.Drawing.Point(12, 385);
            this.text_log.Multiline = true;
            this.text_log.Name = "text_log";
            this.text_log.ReadOnly = true;
            this.text_log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.text_log.Size = new System.Drawing.Size(1156, 200);
            this.text_log.TabIndex = 4;
            // 
            // label_command
            // 
            this.label_command.AutoSize = true;
            this.label_command.Location = new System.Drawing.Point(12, 46);
            this.label_command.Name = "label_command";
            this.label_command.TabIndex = 5;
            this.label_command.Text = "Command";
            // 
            // combo_command
            // 
            this.combo_command.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.combo_command.FormattingEnabled = true;
            this.combo_command.Location = new System.Drawing.Point(80, 43);
            this.combo_command.Name = "combo_command";
            this.combo_command.Size = new System.Drawing.Size(80, 21);
            this.combo_command.TabIndex = 6;
            // 
            // label_cco_role
            // 
            this.label_cco_role.AutoSize = true;
            this.label_cco_role.Location = new System.Drawing.Point(175, 46);
            this.label_cco_role.Name = "label_cco_role";
            this.label_cco_role.TabIndex = 7;
            this.label_cco_role.Text = "CCo Role";
            // 
            // combo_cco_role
            // 
            this.combo_cco_role.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.combo_cco_role.FormattingEnabled = true;
            this.combo_cco_role.Location = new System.Drawing.Point(235, 43);
            this.combo_cco_role.Name = "combo_cco_role";
            this.combo_cco_role.Size = new System.Drawing.Size(80, 21);
            this.combo_cco_role.TabIndex = 8;
            // 
            // label_wait_time
            // 
            this.label_wait_time.AutoSize = true;
            this.label_wait_time.Location = new System.Drawing.Point(330, 46);
            this.label_wait_time.Name = "label_wait_time";
            this.label_wait_time.TabIndex = 9;
            this.label_wait_time.Text = "Wait Time";
            // 
            // combo_wait_time
            // 
            this.combo_wait_time.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.combo_wait_time.FormattingEnabled = true;
            this.combo_wait_time.Location = new System.Drawing.Point(395, 43);
            this.combo_wait_time.Name = "combo_wait_time";
            this.combo_wait_time.Size = new System.Drawing.Size(60, 21);
            this.combo_wait_time.TabIndex = 10;
            // 
            // label_pass_phrase
            // 
            this.label_pass_phrase.AutoSize = true;
            this.label_pass_phrase.Location = new System.Drawing.Point(470, 46);
            this.label_pass_phrase.Name = "label_pass_phrase";
            this.label_pass_phrase.TabIndex = 11;
            this.label_pass_phrase.Text = "Pass Phrase";
            // 
            // text_pass_phrase
            // 
            this.text_pass_phrase.Location = new System.Drawing.Point(545, 43);
            this.text_pass_phrase.Name = "text_pass_phrase";
            this.text_pass_phrase.Size = new System.Drawing.Size(200, 20);
            this.text_pass_phrase.TabIndex = 12;
            // 
            // button_write
            // 
            this.button_write.Location = new System.Drawing.Point(760, 41);
            this.button_write.Name = "button_write";
            this.button_write.Size = new System.Drawing.Size(75, 23);
            this.button_write.TabIndex = 13;
            this.button_write.Text = "Write";
            this.button_write.UseVisualStyleBackColor = true;
            this.button_write.Click += new System.EventHandler(this.button_write_Click);
            // 
            // Belviren_Config_Application
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1180, 597);
            this.Controls.Add(this.button_write);
            this.Controls.Add(this.text_pass_phrase);
            this.Controls.Add(this.label_pass_phrase);
            this.Controls.Add(this.combo_wait_time);
            this.Controls.Add(this.label_wait_time);
            this.Controls.Add(this.combo_cco_role);
            this.Controls.Add(this.label_cco_role);
            this.Controls.Add(this.combo_command);
            this.Controls.Add(this.label_command);
            this.Controls.Add(this.text_log);
            this.Controls.Add(this.tree_network);
            this.Controls.Add(this.button_read);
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
        private System.Windows.Forms.Button button_read;
        private System.Windows.Forms.TreeView tree_network;
        private System.Windows.Forms.Label label_command;
        private System.Windows.Forms.ComboBox combo_command;
        private System.Windows.Forms.Label label_cco_role;
        private System.Windows.Forms.ComboBox combo_cco_role;
        private System.Windows.Forms.Label label_wait_time;
        private System.Windows.Forms.ComboBox combo_wait_time;
        private System.Windows.Forms.Label label_pass_phrase;
        private System.Windows.Forms.TextBox text_pass_phrase;
        private System.Windows.Forms.Button button_write;
    }
}
