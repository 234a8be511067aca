namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    partial class AdminRole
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

            if (disposing == true)
            {
                if (bindingSource != null)
                    bindingSource.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdminRole));
            this.btnSave = new System.Windows.Forms.Button();
            this.MainGroupBox = new System.Windows.Forms.GroupBox();
            this.searchResultMessage = new System.Windows.Forms.Label();
            this.BttnApplySelected = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.BttnSearch = new System.Windows.Forms.Button();
            this.txtBoxSearch = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SelectedGroupBox = new System.Windows.Forms.GroupBox();
            this.DataGridAccounts = new System.Windows.Forms.DataGridView();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.LinkLabelRoleSystemDescription = new System.Windows.Forms.LinkLabel();
            this.searchResultList = new System.Windows.Forms.ListBox();
            this.lblWarningUserNotCurrentWindowsUser = new System.Windows.Forms.Label();
            this.MainGroupBox.SuspendLayout();
            this.SelectedGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridAccounts)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(285, 402);
            this.btnSave.Name = "bttnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 6;
            this.btnSave.Text = Resources.Setup.BtnSave_Text;
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // MainGroupBox
            // 
            this.MainGroupBox.Controls.Add(this.searchResultMessage);
            this.MainGroupBox.Controls.Add(this.BttnApplySelected);
            this.MainGroupBox.Controls.Add(this.label6);
            this.MainGroupBox.Controls.Add(this.label5);
            this.MainGroupBox.Controls.Add(this.searchResultList);
            this.MainGroupBox.Controls.Add(this.BttnSearch);
            this.MainGroupBox.Controls.Add(this.txtBoxSearch);
            this.MainGroupBox.Location = new System.Drawing.Point(15, 97);
            this.MainGroupBox.Name = "MainGroupBox";
            this.MainGroupBox.Size = new System.Drawing.Size(425, 151);
            this.MainGroupBox.TabIndex = 12;
            this.MainGroupBox.TabStop = false;
            this.MainGroupBox.Text = "Search a Group or User in the Active Directory";
            // 
            // searchResultMessage
            // 
            this.searchResultMessage.AutoSize = true;
            this.searchResultMessage.Location = new System.Drawing.Point(59, 44);
            this.searchResultMessage.Name = "searchResultMessage";
            this.searchResultMessage.Size = new System.Drawing.Size(0, 13);
            this.searchResultMessage.TabIndex = 7;
            // 
            // BttnApplySelected
            // 
            this.BttnApplySelected.Location = new System.Drawing.Point(157, 113);
            this.BttnApplySelected.Name = "bttnApplySelected";
            this.BttnApplySelected.Size = new System.Drawing.Size(144, 23);
            this.BttnApplySelected.TabIndex = 3;
            this.BttnApplySelected.Text = Resources.Setup.BttnApplySelected_Text;
            this.BttnApplySelected.UseVisualStyleBackColor = true;
            this.BttnApplySelected.Click += new System.EventHandler(this.BttnApplySelected_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 65);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(40, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "Found:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(16, 23);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(38, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Name:";
            // 
            // BttnSearch
            // 
            this.BttnSearch.Location = new System.Drawing.Point(337, 19);
            this.BttnSearch.Name = "BttnSearch";
            this.BttnSearch.Size = new System.Drawing.Size(59, 23);
            this.BttnSearch.TabIndex = 1;
            this.BttnSearch.Text = Resources.Setup.BttnSearch_Text;
            this.BttnSearch.UseVisualStyleBackColor = true;
            this.BttnSearch.Click += new System.EventHandler(this.BttnSearch_Click);
            // 
            // txtBoxSearch
            // 
            this.txtBoxSearch.Location = new System.Drawing.Point(61, 20);
            this.txtBoxSearch.Name = "txtBoxSearch";
            this.txtBoxSearch.Size = new System.Drawing.Size(270, 20);
            this.txtBoxSearch.TabIndex = 0;
            this.txtBoxSearch.TextChanged += new System.EventHandler(this.TxtBoxSearch_Enter);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 65);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(424, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "Please add windows accounts (users or groups) to the Web Access´s 'Administrator'-role:";
            // 
            // SelectedGroupBox
            // 
            this.SelectedGroupBox.Controls.Add(this.DataGridAccounts);
            this.SelectedGroupBox.Location = new System.Drawing.Point(15, 254);
            this.SelectedGroupBox.Name = "SelectedGroupBox";
            this.SelectedGroupBox.Size = new System.Drawing.Size(427, 119);
            this.SelectedGroupBox.TabIndex = 13;
            this.SelectedGroupBox.TabStop = false;
            this.SelectedGroupBox.Text = "Member of the Administrator-Role";
            // 
            // DataGridAccounts
            // 
            this.DataGridAccounts.AllowUserToAddRows = false;
            this.DataGridAccounts.AllowUserToDeleteRows = false;
            this.DataGridAccounts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.DataGridAccounts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridAccounts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataGridAccounts.Location = new System.Drawing.Point(3, 16);
            this.DataGridAccounts.Name = "DataGridAccounts";
            this.DataGridAccounts.ReadOnly = true;
            this.DataGridAccounts.Size = new System.Drawing.Size(421, 100);
            this.DataGridAccounts.TabIndex = 0;
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Location = new System.Drawing.Point(367, 402);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.ButtonCancel.TabIndex = 14;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // LinkLabelRoleSystemDescription
            // 
            this.LinkLabelRoleSystemDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LinkLabelRoleSystemDescription.LinkArea = new System.Windows.Forms.LinkArea(27, 11);
            this.LinkLabelRoleSystemDescription.Location = new System.Drawing.Point(15, 13);
            this.LinkLabelRoleSystemDescription.Name = "LinkLabelRoleSystemDescription";
            this.LinkLabelRoleSystemDescription.Size = new System.Drawing.Size(428, 52);
            this.LinkLabelRoleSystemDescription.TabIndex = 15;
            this.LinkLabelRoleSystemDescription.TabStop = true;
            this.LinkLabelRoleSystemDescription.Text = resources.GetString("LinkLabelRoleSystemDescription.Text");
            this.LinkLabelRoleSystemDescription.UseCompatibleTextRendering = true;
            this.LinkLabelRoleSystemDescription.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelRoleSystemDescription_LinkClicked);
            // 
            // searchResultList
            // 
            this.searchResultList.FormattingEnabled = true;
            this.searchResultList.Location = new System.Drawing.Point(62, 64);
            this.searchResultList.Name = "searchResultList";
            this.searchResultList.Size = new System.Drawing.Size(335, 43);
            this.searchResultList.TabIndex = 2;
            this.searchResultList.SelectedIndexChanged += new System.EventHandler(this.SearchResultsListBox_SelectedIndexChanged);
            // 
            // lblWarningUserNotCurrentWindowsUser
            // 
            this.lblWarningUserNotCurrentWindowsUser.AutoSize = true;
            this.lblWarningUserNotCurrentWindowsUser.Location = new System.Drawing.Point(21, 379);
            this.lblWarningUserNotCurrentWindowsUser.Name = "LabelWarningUserNotCurrentWindowsUser";
            this.lblWarningUserNotCurrentWindowsUser.Size = new System.Drawing.Size(0, 13);
            this.lblWarningUserNotCurrentWindowsUser.TabIndex = 0;
            // 
            // AdminRole
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(455, 441);
            this.Controls.Add(this.LinkLabelRoleSystemDescription);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.lblWarningUserNotCurrentWindowsUser);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.MainGroupBox);
            this.Controls.Add(this.SelectedGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AdminRole";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SpaceObServer Web Access - Setup";
            this.Load += new System.EventHandler(this.AdminRole_LoadAsync);
            this.MainGroupBox.ResumeLayout(false);
            this.MainGroupBox.PerformLayout();
            this.SelectedGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridAccounts)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox MainGroupBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox SelectedGroupBox;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button BttnApplySelected;
        private System.Windows.Forms.Button BttnSearch;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtBoxSearch;
        private System.Windows.Forms.Label searchResultMessage;
        private System.Windows.Forms.DataGridView DataGridAccounts;
        private System.Windows.Forms.LinkLabel LinkLabelRoleSystemDescription;
        private System.Windows.Forms.Label lblWarningUserNotCurrentWindowsUser;
        private System.Windows.Forms.ListBox searchResultList;
    }
}
