namespace BinXmlConverter;

partial class ConverterSuiteForm
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this._headerPanel = new System.Windows.Forms.Panel();
        this._headerActions = new System.Windows.Forms.FlowLayoutPanel();
        this._buttonOpenBin = new System.Windows.Forms.Button();
        this._buttonOpenXml = new System.Windows.Forms.Button();
        this._buttonOpenData = new System.Windows.Forms.Button();
        this._subtitleLabel = new System.Windows.Forms.Label();
        this._titleLabel = new System.Windows.Forms.Label();
        this._contentPanel = new System.Windows.Forms.Panel();
        this._mainSplit = new System.Windows.Forms.SplitContainer();
        this._profilesGroup = new System.Windows.Forms.GroupBox();
        this._profileList = new System.Windows.Forms.ListBox();
        this._profileCountLabel = new System.Windows.Forms.Label();
        this._searchBox = new System.Windows.Forms.TextBox();
        this._rightLayout = new System.Windows.Forms.TableLayoutPanel();
        this._overviewGroup = new System.Windows.Forms.GroupBox();
        this._descriptionBox = new System.Windows.Forms.TextBox();
        this._profileNameValue = new System.Windows.Forms.Label();
        this._detailsGroup = new System.Windows.Forms.GroupBox();
        this._notesBox = new System.Windows.Forms.TextBox();
        this._notesLabel = new System.Windows.Forms.Label();
        this._structBox = new System.Windows.Forms.TextBox();
        this._structLabel = new System.Windows.Forms.Label();
        this._xmlFilesList = new System.Windows.Forms.ListBox();
        this._xmlFilesLabel = new System.Windows.Forms.Label();
        this._binFilesList = new System.Windows.Forms.ListBox();
        this._binFilesLabel = new System.Windows.Forms.Label();
        this._actionsGroup = new System.Windows.Forms.GroupBox();
        this._toBinButton = new System.Windows.Forms.Button();
        this._toXmlButton = new System.Windows.Forms.Button();
        this._validateButton = new System.Windows.Forms.Button();
        this._statusValue = new System.Windows.Forms.Label();
        this._statusLabel = new System.Windows.Forms.Label();
        this._activityGroup = new System.Windows.Forms.GroupBox();
        this._activityLog = new System.Windows.Forms.TextBox();
        this._headerPanel.SuspendLayout();
        this._headerActions.SuspendLayout();
        this._contentPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this._mainSplit).BeginInit();
        this._mainSplit.Panel1.SuspendLayout();
        this._mainSplit.Panel2.SuspendLayout();
        this._mainSplit.SuspendLayout();
        this._profilesGroup.SuspendLayout();
        this._rightLayout.SuspendLayout();
        this._overviewGroup.SuspendLayout();
        this._detailsGroup.SuspendLayout();
        this._actionsGroup.SuspendLayout();
        this._activityGroup.SuspendLayout();
        this.SuspendLayout();
        // 
        // _headerPanel
        // 
        this._headerPanel.Controls.Add(this._headerActions);
        this._headerPanel.Controls.Add(this._subtitleLabel);
        this._headerPanel.Controls.Add(this._titleLabel);
        this._headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
        this._headerPanel.Location = new System.Drawing.Point(0, 0);
        this._headerPanel.Name = "_headerPanel";
        this._headerPanel.Padding = new System.Windows.Forms.Padding(24, 18, 24, 12);
        this._headerPanel.Size = new System.Drawing.Size(1264, 96);
        this._headerPanel.TabIndex = 0;
        // 
        // _headerActions
        // 
        this._headerActions.Controls.Add(this._buttonOpenBin);
        this._headerActions.Controls.Add(this._buttonOpenXml);
        this._headerActions.Controls.Add(this._buttonOpenData);
        this._headerActions.Dock = System.Windows.Forms.DockStyle.Right;
        this._headerActions.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
        this._headerActions.Location = new System.Drawing.Point(820, 18);
        this._headerActions.Name = "_headerActions";
        this._headerActions.Padding = new System.Windows.Forms.Padding(0, 12, 0, 0);
        this._headerActions.Size = new System.Drawing.Size(420, 66);
        this._headerActions.TabIndex = 2;
        this._headerActions.WrapContents = false;
        // 
        // _buttonOpenBin
        // 
        this._buttonOpenBin.Location = new System.Drawing.Point(290, 15);
        this._buttonOpenBin.Margin = new System.Windows.Forms.Padding(12, 3, 3, 3);
        this._buttonOpenBin.Name = "_buttonOpenBin";
        this._buttonOpenBin.Size = new System.Drawing.Size(115, 34);
        this._buttonOpenBin.TabIndex = 0;
        this._buttonOpenBin.Text = "Open BIN";
        this._buttonOpenBin.UseVisualStyleBackColor = true;
        // 
        // _buttonOpenXml
        // 
        this._buttonOpenXml.Location = new System.Drawing.Point(160, 15);
        this._buttonOpenXml.Margin = new System.Windows.Forms.Padding(12, 3, 3, 3);
        this._buttonOpenXml.Name = "_buttonOpenXml";
        this._buttonOpenXml.Size = new System.Drawing.Size(115, 34);
        this._buttonOpenXml.TabIndex = 1;
        this._buttonOpenXml.Text = "Open XML";
        this._buttonOpenXml.UseVisualStyleBackColor = true;
        // 
        // _buttonOpenData
        // 
        this._buttonOpenData.Location = new System.Drawing.Point(30, 15);
        this._buttonOpenData.Margin = new System.Windows.Forms.Padding(12, 3, 3, 3);
        this._buttonOpenData.Name = "_buttonOpenData";
        this._buttonOpenData.Size = new System.Drawing.Size(115, 34);
        this._buttonOpenData.TabIndex = 2;
        this._buttonOpenData.Text = "Open DATA";
        this._buttonOpenData.UseVisualStyleBackColor = true;
        // 
        // _subtitleLabel
        // 
        this._subtitleLabel.AutoSize = true;
        this._subtitleLabel.ForeColor = System.Drawing.Color.DimGray;
        this._subtitleLabel.Location = new System.Drawing.Point(20, 58);
        this._subtitleLabel.Name = "_subtitleLabel";
        this._subtitleLabel.Size = new System.Drawing.Size(529, 15);
        this._subtitleLabel.TabIndex = 1;
        this._subtitleLabel.Text = "Profile-based conversion suite for client BIN packages and their XML representations.";
        // 
        // _titleLabel
        // 
        this._titleLabel.AutoSize = true;
        this._titleLabel.Font = new System.Drawing.Font("Segoe UI", 22F, System.Drawing.FontStyle.Bold);
        this._titleLabel.Location = new System.Drawing.Point(18, 10);
        this._titleLabel.Name = "_titleLabel";
        this._titleLabel.Size = new System.Drawing.Size(420, 41);
        this._titleLabel.TabIndex = 0;
        this._titleLabel.Text = "DGMO BIN XML Converter";
        // 
        // _contentPanel
        // 
        this._contentPanel.Controls.Add(this._mainSplit);
        this._contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this._contentPanel.Location = new System.Drawing.Point(0, 96);
        this._contentPanel.Name = "_contentPanel";
        this._contentPanel.Padding = new System.Windows.Forms.Padding(24, 18, 24, 24);
        this._contentPanel.Size = new System.Drawing.Size(1264, 725);
        this._contentPanel.TabIndex = 1;
        // 
        // _mainSplit
        // 
        this._mainSplit.Dock = System.Windows.Forms.DockStyle.Fill;
        this._mainSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
        this._mainSplit.Location = new System.Drawing.Point(24, 18);
        this._mainSplit.Name = "_mainSplit";
        // 
        // _mainSplit.Panel1
        // 
        this._mainSplit.Panel1.Controls.Add(this._profilesGroup);
        this._mainSplit.Panel1.Padding = new System.Windows.Forms.Padding(0, 0, 16, 0);
        // 
        // _mainSplit.Panel2
        // 
        this._mainSplit.Panel2.Controls.Add(this._rightLayout);
        this._mainSplit.Panel2.Padding = new System.Windows.Forms.Padding(16, 0, 0, 0);
        this._mainSplit.Size = new System.Drawing.Size(1216, 683);
        this._mainSplit.SplitterDistance = 255;
        this._mainSplit.TabIndex = 0;
        // 
        // _profilesGroup
        // 
        this._profilesGroup.Controls.Add(this._profileList);
        this._profilesGroup.Controls.Add(this._profileCountLabel);
        this._profilesGroup.Controls.Add(this._searchBox);
        this._profilesGroup.Dock = System.Windows.Forms.DockStyle.Fill;
        this._profilesGroup.Location = new System.Drawing.Point(0, 0);
        this._profilesGroup.Name = "_profilesGroup";
        this._profilesGroup.Padding = new System.Windows.Forms.Padding(12);
        this._profilesGroup.Size = new System.Drawing.Size(255, 683);
        this._profilesGroup.TabIndex = 0;
        this._profilesGroup.TabStop = false;
        this._profilesGroup.Text = "Conversion Profiles";
        // 
        // _profileList
        // 
        this._profileList.BackColor = System.Drawing.Color.White;
        this._profileList.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this._profileList.Dock = System.Windows.Forms.DockStyle.Fill;
        this._profileList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
        this._profileList.Font = new System.Drawing.Font("Segoe UI", 10F);
        this._profileList.FormattingEnabled = true;
        this._profileList.IntegralHeight = false;
        this._profileList.ItemHeight = 72;
        this._profileList.Location = new System.Drawing.Point(12, 69);
        this._profileList.Name = "_profileList";
        this._profileList.Size = new System.Drawing.Size(231, 602);
        this._profileList.TabIndex = 2;
        // 
        // _profileCountLabel
        // 
        this._profileCountLabel.Dock = System.Windows.Forms.DockStyle.Top;
        this._profileCountLabel.ForeColor = System.Drawing.Color.DimGray;
        this._profileCountLabel.Location = new System.Drawing.Point(12, 47);
        this._profileCountLabel.Name = "_profileCountLabel";
        this._profileCountLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
        this._profileCountLabel.Size = new System.Drawing.Size(231, 22);
        this._profileCountLabel.TabIndex = 1;
        this._profileCountLabel.Text = "0 profiles";
        // 
        // _searchBox
        // 
        this._searchBox.Dock = System.Windows.Forms.DockStyle.Top;
        this._searchBox.Location = new System.Drawing.Point(12, 28);
        this._searchBox.Name = "_searchBox";
#if NETCOREAPP3_0_OR_GREATER
        this._searchBox.PlaceholderText = "Search by package, category, or XML file...";
#endif
        this._searchBox.Size = new System.Drawing.Size(231, 23);
        this._searchBox.TabIndex = 0;
        // 
        // _rightLayout
        // 
        this._rightLayout.ColumnCount = 1;
        this._rightLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this._rightLayout.Controls.Add(this._overviewGroup, 0, 0);
        this._rightLayout.Controls.Add(this._detailsGroup, 0, 1);
        this._rightLayout.Controls.Add(this._actionsGroup, 0, 2);
        this._rightLayout.Controls.Add(this._activityGroup, 0, 3);
        this._rightLayout.Dock = System.Windows.Forms.DockStyle.Fill;
        this._rightLayout.Location = new System.Drawing.Point(16, 0);
        this._rightLayout.Name = "_rightLayout";
        this._rightLayout.RowCount = 4;
        this._rightLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 138F));
        this._rightLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 230F));
        this._rightLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 120F));
        this._rightLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this._rightLayout.Size = new System.Drawing.Size(941, 683);
        this._rightLayout.TabIndex = 0;
        // 
        // _overviewGroup
        // 
        this._overviewGroup.Controls.Add(this._descriptionBox);
        this._overviewGroup.Controls.Add(this._profileNameValue);
        this._overviewGroup.Dock = System.Windows.Forms.DockStyle.Fill;
        this._overviewGroup.Location = new System.Drawing.Point(0, 0);
        this._overviewGroup.Margin = new System.Windows.Forms.Padding(0, 0, 0, 12);
        this._overviewGroup.Name = "_overviewGroup";
        this._overviewGroup.Size = new System.Drawing.Size(941, 126);
        this._overviewGroup.TabIndex = 0;
        this._overviewGroup.TabStop = false;
        this._overviewGroup.Text = "Profile Overview";
        // 
        // _descriptionBox
        // 
        this._descriptionBox.BackColor = System.Drawing.Color.White;
        this._descriptionBox.Location = new System.Drawing.Point(22, 84);
        this._descriptionBox.Name = "_descriptionBox";
        this._descriptionBox.ReadOnly = true;
        this._descriptionBox.Size = new System.Drawing.Size(890, 23);
        this._descriptionBox.TabIndex = 1;
        // 
        // _profileNameValue
        // 
        this._profileNameValue.AutoSize = true;
        this._profileNameValue.Font = new System.Drawing.Font("Segoe UI Semibold", 17F, System.Drawing.FontStyle.Bold);
        this._profileNameValue.Location = new System.Drawing.Point(22, 40);
        this._profileNameValue.Name = "_profileNameValue";
        this._profileNameValue.Size = new System.Drawing.Size(191, 31);
        this._profileNameValue.TabIndex = 0;
        this._profileNameValue.Text = "Select a profile";
        // 
        // _detailsGroup
        // 
        this._detailsGroup.Controls.Add(this._notesBox);
        this._detailsGroup.Controls.Add(this._notesLabel);
        this._detailsGroup.Controls.Add(this._structBox);
        this._detailsGroup.Controls.Add(this._structLabel);
        this._detailsGroup.Controls.Add(this._xmlFilesList);
        this._detailsGroup.Controls.Add(this._xmlFilesLabel);
        this._detailsGroup.Controls.Add(this._binFilesList);
        this._detailsGroup.Controls.Add(this._binFilesLabel);
        this._detailsGroup.Dock = System.Windows.Forms.DockStyle.Fill;
        this._detailsGroup.Location = new System.Drawing.Point(0, 138);
        this._detailsGroup.Margin = new System.Windows.Forms.Padding(0, 0, 0, 12);
        this._detailsGroup.Name = "_detailsGroup";
        this._detailsGroup.Size = new System.Drawing.Size(941, 218);
        this._detailsGroup.TabIndex = 1;
        this._detailsGroup.TabStop = false;
        this._detailsGroup.Text = "Files, Struct Truth and Notes";
        // 
        // _notesBox
        // 
        this._notesBox.BackColor = System.Drawing.Color.White;
        this._notesBox.Location = new System.Drawing.Point(448, 147);
        this._notesBox.Multiline = true;
        this._notesBox.Name = "_notesBox";
        this._notesBox.ReadOnly = true;
        this._notesBox.Size = new System.Drawing.Size(464, 52);
        this._notesBox.TabIndex = 7;
        // 
        // _notesLabel
        // 
        this._notesLabel.AutoSize = true;
        this._notesLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold);
        this._notesLabel.ForeColor = System.Drawing.Color.DimGray;
        this._notesLabel.Location = new System.Drawing.Point(445, 129);
        this._notesLabel.Name = "_notesLabel";
        this._notesLabel.Size = new System.Drawing.Size(73, 15);
        this._notesLabel.TabIndex = 6;
        this._notesLabel.Text = "Profile notes";
        // 
        // _structBox
        // 
        this._structBox.BackColor = System.Drawing.Color.White;
        this._structBox.Location = new System.Drawing.Point(22, 147);
        this._structBox.Multiline = true;
        this._structBox.Name = "_structBox";
        this._structBox.ReadOnly = true;
        this._structBox.Size = new System.Drawing.Size(390, 52);
        this._structBox.TabIndex = 5;
        // 
        // _structLabel
        // 
        this._structLabel.AutoSize = true;
        this._structLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold);
        this._structLabel.ForeColor = System.Drawing.Color.DimGray;
        this._structLabel.Location = new System.Drawing.Point(19, 129);
        this._structLabel.Name = "_structLabel";
        this._structLabel.Size = new System.Drawing.Size(114, 15);
        this._structLabel.TabIndex = 4;
        this._structLabel.Text = "C++ struct reference";
        // 
        // _xmlFilesList
        // 
        this._xmlFilesList.FormattingEnabled = true;
        this._xmlFilesList.ItemHeight = 15;
        this._xmlFilesList.Location = new System.Drawing.Point(448, 51);
        this._xmlFilesList.Name = "_xmlFilesList";
        this._xmlFilesList.SelectionMode = System.Windows.Forms.SelectionMode.None;
        this._xmlFilesList.Size = new System.Drawing.Size(464, 64);
        this._xmlFilesList.TabIndex = 3;
        // 
        // _xmlFilesLabel
        // 
        this._xmlFilesLabel.AutoSize = true;
        this._xmlFilesLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold);
        this._xmlFilesLabel.ForeColor = System.Drawing.Color.DimGray;
        this._xmlFilesLabel.Location = new System.Drawing.Point(445, 33);
        this._xmlFilesLabel.Name = "_xmlFilesLabel";
        this._xmlFilesLabel.Size = new System.Drawing.Size(95, 15);
        this._xmlFilesLabel.TabIndex = 2;
        this._xmlFilesLabel.Text = "XML package files";
        // 
        // _binFilesList
        // 
        this._binFilesList.FormattingEnabled = true;
        this._binFilesList.ItemHeight = 15;
        this._binFilesList.Location = new System.Drawing.Point(22, 51);
        this._binFilesList.Name = "_binFilesList";
        this._binFilesList.SelectionMode = System.Windows.Forms.SelectionMode.None;
        this._binFilesList.Size = new System.Drawing.Size(390, 64);
        this._binFilesList.TabIndex = 1;
        // 
        // _binFilesLabel
        // 
        this._binFilesLabel.AutoSize = true;
        this._binFilesLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold);
        this._binFilesLabel.ForeColor = System.Drawing.Color.DimGray;
        this._binFilesLabel.Location = new System.Drawing.Point(19, 33);
        this._binFilesLabel.Name = "_binFilesLabel";
        this._binFilesLabel.Size = new System.Drawing.Size(88, 15);
        this._binFilesLabel.TabIndex = 0;
        this._binFilesLabel.Text = "Source BIN files";
        // 
        // _actionsGroup
        // 
        this._actionsGroup.Controls.Add(this._toBinButton);
        this._actionsGroup.Controls.Add(this._toXmlButton);
        this._actionsGroup.Controls.Add(this._validateButton);
        this._actionsGroup.Controls.Add(this._statusValue);
        this._actionsGroup.Controls.Add(this._statusLabel);
        this._actionsGroup.Dock = System.Windows.Forms.DockStyle.Fill;
        this._actionsGroup.Location = new System.Drawing.Point(0, 368);
        this._actionsGroup.Margin = new System.Windows.Forms.Padding(0, 0, 0, 12);
        this._actionsGroup.Name = "_actionsGroup";
        this._actionsGroup.Size = new System.Drawing.Size(941, 108);
        this._actionsGroup.TabIndex = 2;
        this._actionsGroup.TabStop = false;
        this._actionsGroup.Text = "Actions";
        // 
        // _toBinButton
        // 
        this._toBinButton.Location = new System.Drawing.Point(762, 46);
        this._toBinButton.Name = "_toBinButton";
        this._toBinButton.Size = new System.Drawing.Size(150, 38);
        this._toBinButton.TabIndex = 4;
        this._toBinButton.Text = "XML -> BIN";
        this._toBinButton.UseVisualStyleBackColor = true;
        // 
        // _toXmlButton
        // 
        this._toXmlButton.Location = new System.Drawing.Point(606, 46);
        this._toXmlButton.Name = "_toXmlButton";
        this._toXmlButton.Size = new System.Drawing.Size(150, 38);
        this._toXmlButton.TabIndex = 3;
        this._toXmlButton.Text = "BIN -> XML";
        this._toXmlButton.UseVisualStyleBackColor = true;
        // 
        // _validateButton
        // 
        this._validateButton.Location = new System.Drawing.Point(450, 46);
        this._validateButton.Name = "_validateButton";
        this._validateButton.Size = new System.Drawing.Size(150, 38);
        this._validateButton.TabIndex = 2;
        this._validateButton.Text = "Validate Paths";
        this._validateButton.UseVisualStyleBackColor = true;
        // 
        // _statusValue
        // 
        this._statusValue.AutoSize = true;
        this._statusValue.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold);
        this._statusValue.Location = new System.Drawing.Point(19, 59);
        this._statusValue.Name = "_statusValue";
        this._statusValue.Size = new System.Drawing.Size(50, 21);
        this._statusValue.TabIndex = 1;
        this._statusValue.Text = "Ready";
        // 
        // _statusLabel
        // 
        this._statusLabel.AutoSize = true;
        this._statusLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold);
        this._statusLabel.ForeColor = System.Drawing.Color.DimGray;
        this._statusLabel.Location = new System.Drawing.Point(19, 34);
        this._statusLabel.Name = "_statusLabel";
        this._statusLabel.Size = new System.Drawing.Size(39, 15);
        this._statusLabel.TabIndex = 0;
        this._statusLabel.Text = "Status";
        // 
        // _activityGroup
        // 
        this._activityGroup.Controls.Add(this._activityLog);
        this._activityGroup.Dock = System.Windows.Forms.DockStyle.Fill;
        this._activityGroup.Location = new System.Drawing.Point(0, 488);
        this._activityGroup.Margin = new System.Windows.Forms.Padding(0);
        this._activityGroup.Name = "_activityGroup";
        this._activityGroup.Padding = new System.Windows.Forms.Padding(12);
        this._activityGroup.Size = new System.Drawing.Size(941, 195);
        this._activityGroup.TabIndex = 3;
        this._activityGroup.TabStop = false;
        this._activityGroup.Text = "Activity Log";
        // 
        // _activityLog
        // 
        this._activityLog.Dock = System.Windows.Forms.DockStyle.Fill;
        this._activityLog.Font = new System.Drawing.Font("Consolas", 10F);
        this._activityLog.Location = new System.Drawing.Point(12, 28);
        this._activityLog.Multiline = true;
        this._activityLog.Name = "_activityLog";
        this._activityLog.ReadOnly = true;
        this._activityLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this._activityLog.Size = new System.Drawing.Size(917, 155);
        this._activityLog.TabIndex = 0;
        // 
        // ConverterSuiteForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.White;
        this.ClientSize = new System.Drawing.Size(1264, 821);
        this.Controls.Add(this._contentPanel);
        this.Controls.Add(this._headerPanel);
        this.Font = new System.Drawing.Font("Segoe UI", 9F);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.MaximizeBox = false;
        this.MaximumSize = new System.Drawing.Size(1280, 860);
        this.MinimumSize = new System.Drawing.Size(1280, 860);
        this.Name = "ConverterSuiteForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "DGMO BIN XML Converter";
        this._headerPanel.ResumeLayout(false);
        this._headerPanel.PerformLayout();
        this._headerActions.ResumeLayout(false);
        this._contentPanel.ResumeLayout(false);
        this._mainSplit.Panel1.ResumeLayout(false);
        this._mainSplit.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)this._mainSplit).EndInit();
        this._mainSplit.ResumeLayout(false);
        this._profilesGroup.ResumeLayout(false);
        this._profilesGroup.PerformLayout();
        this._rightLayout.ResumeLayout(false);
        this._overviewGroup.ResumeLayout(false);
        this._overviewGroup.PerformLayout();
        this._detailsGroup.ResumeLayout(false);
        this._detailsGroup.PerformLayout();
        this._actionsGroup.ResumeLayout(false);
        this._actionsGroup.PerformLayout();
        this._activityGroup.ResumeLayout(false);
        this._activityGroup.PerformLayout();
        this.ResumeLayout(false);
    }

    private System.Windows.Forms.Panel _headerPanel;
    private System.Windows.Forms.Label _titleLabel;
    private System.Windows.Forms.Label _subtitleLabel;
    private System.Windows.Forms.FlowLayoutPanel _headerActions;
    private System.Windows.Forms.Button _buttonOpenData;
    private System.Windows.Forms.Button _buttonOpenXml;
    private System.Windows.Forms.Button _buttonOpenBin;
    private System.Windows.Forms.Panel _contentPanel;
    private System.Windows.Forms.SplitContainer _mainSplit;
    private System.Windows.Forms.GroupBox _profilesGroup;
    private System.Windows.Forms.TextBox _searchBox;
    private System.Windows.Forms.Label _profileCountLabel;
    private System.Windows.Forms.ListBox _profileList;
    private System.Windows.Forms.TableLayoutPanel _rightLayout;
    private System.Windows.Forms.GroupBox _overviewGroup;
    private System.Windows.Forms.Label _profileNameValue;
    private System.Windows.Forms.TextBox _descriptionBox;
    private System.Windows.Forms.GroupBox _detailsGroup;
    private System.Windows.Forms.Label _binFilesLabel;
    private System.Windows.Forms.ListBox _binFilesList;
    private System.Windows.Forms.Label _xmlFilesLabel;
    private System.Windows.Forms.ListBox _xmlFilesList;
    private System.Windows.Forms.Label _structLabel;
    private System.Windows.Forms.TextBox _structBox;
    private System.Windows.Forms.Label _notesLabel;
    private System.Windows.Forms.TextBox _notesBox;
    private System.Windows.Forms.GroupBox _actionsGroup;
    private System.Windows.Forms.Label _statusLabel;
    private System.Windows.Forms.Label _statusValue;
    private System.Windows.Forms.Button _validateButton;
    private System.Windows.Forms.Button _toXmlButton;
    private System.Windows.Forms.Button _toBinButton;
    private System.Windows.Forms.GroupBox _activityGroup;
    private System.Windows.Forms.TextBox _activityLog;
}
