using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BonjourBrowser.Properties;

namespace BonjourBrowser
{
	partial class BrowserForm
	{
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            var txtKeyColumn = new ColumnHeader
            {
                Text = @"Key",
                Width = 100
            };
            var txtValueColumn = new ColumnHeader
            {
                Text = @"Value",
                Width = 280
            };
            var txtIPColumn = new ColumnHeader
            {
                Text = @"IP",
                Width = 300
            };
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BrowserForm));
			this.servicesList = new ListView();
			this.TypeColumn = new ColumnHeader();
			this.NameColumn = new ColumnHeader();
			this.groupBox1 = new GroupBox();
			this.groupBox2 = new GroupBox();
			this.ipAddressLabel = new Label();
			this.ipListView = new System.Windows.Forms.ListView();
			this.txtRecordListView = new ListView();
			this.txtRecordLabel = new Label();
			this.startStopButton = new Button();
			this.labelVersion = new Label();
            this.linkLabelWebsite = new LinkLabel();
            this.linkCheckForUpdates = new LinkLabel();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
            this.SuspendLayout();			
			// 
			// servicesList
			// 
		    this.servicesList.Columns.AddRange(new ColumnHeader[] {
			this.TypeColumn,
			this.NameColumn});
			this.servicesList.FullRowSelect = true;
			this.servicesList.HideSelection = false;
			this.servicesList.Location = new Point(6, 19);
			this.servicesList.MultiSelect = false;
			this.servicesList.Name = "servicesList";
			this.servicesList.Size = new Size(417, 218);
			this.servicesList.TabIndex = 3;
			this.servicesList.UseCompatibleStateImageBehavior = false;
			this.servicesList.View = View.Details;
			this.servicesList.SelectedIndexChanged += new System.EventHandler(this.ServicesListSelectedIndexChanged);
			this.servicesList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.servicesList_MouseDown);
			// 
			// TypeColumn
			// 
			this.TypeColumn.Text = "Type";
			this.TypeColumn.Width = 140;
			// 
			// NameColumn
			// 
			this.NameColumn.Text = "Name";
			this.NameColumn.Width = 240;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.servicesList);
			this.groupBox1.Location = new Point(12, 59);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(429, 243);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = @"Available Bonjour services:";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.ipAddressLabel);
			this.groupBox2.Controls.Add(this.ipListView);
			this.groupBox2.Controls.Add(this.txtRecordListView);
			this.groupBox2.Controls.Add(this.txtRecordLabel);
			this.groupBox2.Location = new Point(12, 308);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new Size(429, 286);
			this.groupBox2.TabIndex = 5;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = @"Service information:";
			// 
			// ipAddressLabel
			// 
			this.ipAddressLabel.AutoSize = true;
		    this.ipAddressLabel.Location = new Point(6, 149);
			this.ipAddressLabel.Name = "ipAddressLabel";
			this.ipAddressLabel.Size = new Size(69, 13);
			this.ipAddressLabel.TabIndex = 7;
			this.ipAddressLabel.Text = @"IP Addresses";
			this.ipAddressLabel.Visible = false;
			// 
			// ipListView
			// 
		    this.ipListView.Columns.AddRange(new[] {
			    txtIPColumn});
			this.ipListView.FullRowSelect = true;
			this.ipListView.HeaderStyle = ColumnHeaderStyle.None;
			this.ipListView.Location = new Point(6, 165);
			this.ipListView.MultiSelect = false;
			this.ipListView.Name = "ipListView";
			this.ipListView.Size = new Size(417, 113);
			this.ipListView.TabIndex = 6;
			this.ipListView.UseCompatibleStateImageBehavior = false;
			this.ipListView.View = View.Details;
			this.ipListView.Visible = false;
			this.ipListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ipListView_MouseDown);
			// 
			// txtRecordListView
			// 
		    this.txtRecordListView.Columns.AddRange(new[] {
			    txtKeyColumn,
			    txtValueColumn});
			this.txtRecordListView.FullRowSelect = true;
			this.txtRecordListView.Location = new Point(6, 32);
			this.txtRecordListView.MultiSelect = false;
			this.txtRecordListView.Name = "txtRecordListView";
			this.txtRecordListView.Size = new Size(417, 111);
			this.txtRecordListView.TabIndex = 5;
			this.txtRecordListView.UseCompatibleStateImageBehavior = false;
			this.txtRecordListView.View = View.Details;
			this.txtRecordListView.Visible = false;
			this.txtRecordListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtRecordListView_MouseDown);
			// 
			// txtRecordLabel
			// 
			this.txtRecordLabel.AutoSize = true;
			this.txtRecordLabel.Location = new Point(6, 16);
			this.txtRecordLabel.Name = "txtRecordLabel";
			this.txtRecordLabel.Size = new Size(80, 13);
			this.txtRecordLabel.TabIndex = 4;
			this.txtRecordLabel.Text = @"0 TXT Records";
			this.txtRecordLabel.Visible = false;
			// 
			// startStopButton
			// 
		    this.startStopButton.Image = Resources.Refresh;
            this.startStopButton.ImageAlign = ContentAlignment.MiddleLeft;
			this.startStopButton.Location = new Point(398,12);
			this.startStopButton.Name = "startStopButton";
			this.startStopButton.Size = new Size(43, 40);
			this.startStopButton.TabIndex = 2;
			this.startStopButton.UseVisualStyleBackColor = true;
			this.startStopButton.Click += new System.EventHandler(this.StartStopButtonClick);
			// 
			// labelVersion
			// 
			this.labelVersion.AutoSize = true;
			this.labelVersion.Location = new Point(9, 605);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new Size(285, 13);
            this.labelVersion.TabIndex = 6;
            this.labelVersion.Text = @"Bonjour Browser 1.0 © 2011 Example Vendor, Obtedex";
            // 
            // linkLabelWebsite
            // 
            this.linkLabelWebsite.AutoSize = true;
            this.linkLabelWebsite.Location = new Point(9, 627);
            this.linkLabelWebsite.Name = "linkLabelWebsite";
            this.linkLabelWebsite.Size = new Size(46, 13);
            this.linkLabelWebsite.TabIndex = 7;
            this.linkLabelWebsite.TabStop = true;
            this.linkLabelWebsite.Text = @"Website";
            this.linkLabelWebsite.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelWebsite_LinkClicked);
            // 
            // linkCheckForUpdates
            // 
            this.linkCheckForUpdates.AutoSize = true;
            this.linkCheckForUpdates.Location = new Point(347, 627);
            this.linkCheckForUpdates.Name = "linkCheckForUpdates";
            this.linkCheckForUpdates.Size = new Size(94, 13);
            this.linkCheckForUpdates.TabIndex = 8;
            this.linkCheckForUpdates.TabStop = true;
            this.linkCheckForUpdates.Text = @"Check for updates";
            this.linkCheckForUpdates.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkCheckForUpdates_LinkClicked);
			// 
			// BrowserForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(453, 646);
            this.Controls.Add(this.linkCheckForUpdates);
            this.Controls.Add(this.linkLabelWebsite);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.startStopButton);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
			this.Name = "BrowserForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Bonjour browser";
			this.FormClosed += new FormClosedEventHandler(this.Browser_FormClosed);
			this.Load += new System.EventHandler(this.Browser_Load);
			this.Shown += new System.EventHandler(this.BrowserShown);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

        #region Управляемые элементы

		private IContainer components;
		private GroupBox groupBox1;
		private ListView servicesList;
		private ListView txtRecordListView;
		private Label txtRecordLabel;
		private GroupBox groupBox2;
		private Button startStopButton;
		private Label labelVersion;
        private LinkLabel linkLabelWebsite;
        private LinkLabel linkCheckForUpdates;
		private ColumnHeader TypeColumn;
		private ColumnHeader NameColumn;
		private Label ipAddressLabel;
	    private ListView ipListView;

        #endregion

    }
}
