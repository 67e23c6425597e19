namespace Pelrevan.USBDriver
{
  partial class frmMain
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
      this.m_lblProductID = new System.Windows.Forms.Label();
      this.m_txtProductID = new System.Windows.Forms.TextBox();
      this.m_btnOpen = new System.Windows.Forms.Button();
      this.m_btnClose = new System.Windows.Forms.Button();
      this.m_lblDevices = new System.Windows.Forms.Label();
      this.m_lbDevices = new System.Windows.Forms.ListBox();
      this.m_lblCommand = new System.Windows.Forms.Label();
      this.m_txtCommand = new System.Windows.Forms.TextBox();
      this.m_btnWrite = new System.Windows.Forms.Button();
      this.m_btnRead = new System.Windows.Forms.Button();
      this.m_lblReply = new System.Windows.Forms.Label();
      this.m_txtReply = new System.Windows.Forms.TextBox();
      this.m_lblStatus = new System.Windows.Forms.Label();
      this.SuspendLayout();
      //
      // m_lblProductID
      //
      this.m_lblProductID.AutoSize = true;
      this.m_lblProductID.Location = new System.Drawing.Point(12, 15);
      this.m_lblProductID.Name = "m_lblProductID";
      this.m_lblProductID.Text = "Product ID (hex):";
      //
      // m_txtProductID
      //
      this.m_txtProductID.Location = new System.Drawing.Point(120, 12);
      this.m_txtProductID.Name = "m_txtProductID";
      this.m_txtProductID.Size = new System.Drawing.Size(100, 20);
      this.m_txtProductID.TabIndex = 0;
      //
      // m_btnOpen
      //
      this.m_btnOpen.Location = new System.Drawing.Point(230, 10);
      this.m_btnOpen.Name = "m_btnOpen";
      this.m_btnOpen.Size = new System.Drawing.Size(75, 23);
      this.m_btnOpen.TabIndex = 1;
      this.m_btnOpen.Text = "Open";
      this.m_btnOpen.Click += new System.EventHandler(this.m_btnOpen_Click);
      //
      // m_btnClose
      //
      this.m_btnClose.Location = new System.Drawing.Point(315, 10);
      this.m_btnClose.Name = "m_btnClose";
      this.m_btnClose.Size = new System.Drawing.Size(75, 23);
      this.m_btnClose.TabIndex = 2;
      this.m_btnClose.Text = "Close";
      this.m_btnClose.Click += new System.EventHandler(this.m_btnClose_Click);
      //
      // m_lblDevices
      //
      this.m_lblDevices.AutoSize = true;
      this.m_lblDevices.Location = new System.Drawing.Point(12, 45);
      this.m_lblDevices.Name = "m_lblDevices";
      this.m_lblDevices.Text = "Devices:";
      //
      // m_lbDevices
      //
      this.m_lbDevices.Location = new System.Drawing.Point(12, 63);
      this.m_lbDevices.Name = "m_lbDevices";
      this.m_lbDevices.Size = new System.Drawing.Size(378, 95);
      this.m_lbDevices.TabIndex = 3;
      //
      // m_lblCommand
      //
      this.m_lblCommand.AutoSize = true;
      this.m_lblCommand.Location = new System.Drawing.Point(12, 173);
      this.m_lblCommand.Name = "m_lblCommand";
      this.m_lblCommand.Text = "Command:";
      //
      // m_txtCommand
      //
      this.m_txtCommand.Location = new System.Drawing.Point(80, 170);
      this.m_txtCommand.Name = "m_txtCommand";
      this.m_txtCommand.Size = new System.Drawing.Size(140, 20);
      this.m_txtCommand.TabIndex = 4;
      //
      // m_btnWrite
      //
      this.m_btnWrite.Location = new System.Drawing.Point(230, 168);
      this.m_btnWrite.Name = "m_btnWrite";
      this.m_btnWrite.Size = new System.Drawing.Size(75, 23);
      this.m_btnWrite.TabIndex = 5;
      this.m_btnWrite.Text = "Write";
      this.m_btnWrite.Click += new System.EventHandler(this.m_btnWrite_Click);
      //
      // m_btnRead
      //
      this.m_btnRead.Location = new System.Drawing.Point(315, 168);
      this.m_btnRead.Name = "m_btnRead";
      this.m_btnRead.Size = new System.Drawing.Size(75, 23);
      this.m_btnRead.TabIndex = 6;
      this.m_btnRead.Text = "Read";
      this.m_btnRead.Click += new System.EventHandler(this.m_btnRead_Click);
      //
      // m_lblReply
      //
      this.m_lblReply.AutoSize = true;
      this.m_lblReply.Location = new System.Drawing.Point(12, 205);
      this.m_lblReply.Name = "m_lblReply";
      this.m_lblReply.Text = "Reply:";
      //
      // m_txtReply
      //
      this.m_txtReply.Location = new System.Drawing.Point(80, 202);
      this.m_txtReply.Name = "m_txtReply";
      this.m_txtReply.ReadOnly = true;
      this.m_txtReply.Size = new System.Drawing.Size(310, 20);
      this.m_txtReply.TabIndex = 7;
      //
      // m_lblStatus
      //
      this.m_lblStatus.AutoSize = true;
      this.m_lblStatus.Location = new System.Drawing.Point(12, 237);
      this.m_lblStatus.Name = "m_lblStatus";
      //
      // frmMain
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(402, 262);
      this.Controls.Add(this.m_lblProductID);
      this.Controls.Add(this.m_txtProductID);
      this.Controls.Add(this.m_btnOpen);
      this.Controls.Add(this.m_btnClose);
      this.Controls.Add(this.m_lblDevices);
      this.Controls.Add(this.m_lbDevices);
      this.Controls.Add(this.m_lblCommand);
      this.Controls.Add(this.m_txtCommand);
      this.Controls.Add(this.m_btnWrite);
      this.Controls.Add(this.m_btnRead);
      this.Controls.Add(this.m_lblReply);
      this.Controls.Add(this.m_txtReply);
      this.Controls.Add(this.m_lblStatus);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.Name = "frmMain";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label m_lblProductID;
    internal System.Windows.Forms.TextBox m_txtProductID;
    internal System.Windows.Forms.Button m_btnOpen;
    internal System.Windows.Forms.Button m_btnClose;
    private System.Windows.Forms.Label m_lblDevices;
    internal System.Windows.Forms.ListBox m_lbDevices;
    private System.Windows.Forms.Label m_lblCommand;
    internal System.Windows.Forms.TextBox m_txtCommand;
    internal System.Windows.Forms.Button m_btnWrite;
    internal System.Windows.Forms.Button m_btnRead;
    private System.Windows.Forms.Label m_lblReply;
    internal System.Windows.Forms.TextBox m_txtReply;
    internal System.Windows.Forms.Label m_lblStatus;
  }
}
