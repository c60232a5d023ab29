/*
 * Shows device details in a fixed-size tool window with a read-only, five-column grid (MAC
 * address, IP address, host name, baud rate, group ID) and a hidden message label. Both are
 * public, so code outside the form can fill the grid and show the label. The Save menu item
 * exports the grid to a CSV file the user picks: one header line, then one comma-joined line per
 * row.
 */
namespace SettingTool
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class InformationForm : Form
    {
        private System.ComponentModel.IContainer components;
        private SaveFileDialog saveFileDialog1;
        private MenuStrip menuSave;
        private ToolStripMenuItem saveToolStripMenuItem;
        /// <summary>
        /// Users cannot add, delete or resize rows or columns here, so the grid holds only rows put
        /// in by code.
        /// </summary>
        public DataGridView GrInformation;
        /// <summary>
        /// Starts hidden and sits over the grid area at (14, 61), so showing it covers part of the
        /// grid.
        /// </summary>
        public System.Windows.Forms.Label lbError;
        private DataGridViewTextBoxColumn MACaddr;
        private DataGridViewTextBoxColumn IPaddr;
        private DataGridViewTextBoxColumn HostName;
        private DataGridViewTextBoxColumn RS232rate;
        private DataGridViewTextBoxColumn GroupID;

        /// <summary>
        /// Frees the designer container only on an explicit dispose; the base call then disposes
        /// the form and its child controls.
        /// </summary>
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
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.menuSave = new System.Windows.Forms.MenuStrip();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.GrInformation = new System.Windows.Forms.DataGridView();
            this.lbError = new System.Windows.Forms.Label();
            this.MACaddr = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IPaddr = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.HostName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RS232rate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.GroupID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.menuSave.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrInformation)).BeginInit();
            this.SuspendLayout();
            // 
            // menuSave
            // 
            this.menuSave.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripMenuItem});
            this.menuSave.Location = new System.Drawing.Point(0, 0);
            this.menuSave.Name = "menuSave";
            this.menuSave.Size = new System.Drawing.Size(606, 24);
            this.menuSave.TabIndex = 1;
            this.menuSave.Text = "Save";
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            //        
            // GrInformation
            //
            this.GrInformation.AllowUserToAddRows = false;
            this.GrInformation.AllowUserToDeleteRows = false;
            this.GrInformation.AllowUserToResizeColumns = false;
            this.GrInformation.AllowUserToResizeRows = false;
            this.GrInformation.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GrInformation.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.MACaddr,
            this.IPaddr,
            this.HostName,
            this.RS232rate,
            this.GroupID});
            this.GrInformation.Location = new System.Drawing.Point(1, 27);
            this.GrInformation.Name = "GrInformation";
            this.GrInformation.ReadOnly = true;
            this.GrInformation.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.GrInformation.RowHeadersVisible = false;
            this.GrInformation.RowTemplate.Height = 24;
            this.GrInformation.Size = new System.Drawing.Size(605, 144);
            this.GrInformation.TabIndex = 3;
            this.GrInformation.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.GrInformation_CellContentClick);
            //        
            // lbError
            //
            this.lbError.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbError.Location = new System.Drawing.Point(14, 61);
            this.lbError.Name = "lbError";
            this.lbError.Size = new System.Drawing.Size(580, 28);
            this.lbError.TabIndex = 4;
            this.lbError.Text = "※ Connecting, please wait for 1 minute then geting again. If long time can\'t to c" +
    "onnect please check your Group ID Setting have correspond with gateway";
            this.lbError.Visible = false;
            // 
            // MACaddr
            // 
            this.MACaddr.HeaderText = "MAC address";
            this.MACaddr.Name = "MACaddr";
            this.MACaddr.ReadOnly = true;
            // 
            // IPaddr
            // 
            this.IPaddr.HeaderText = "IP address";
            this.IPaddr.Name = "IPaddr";
            this.IPaddr.ReadOnly = true;
            // 
            // HostName
            // 
            this.HostName.HeaderText = "Host Name";
            this.HostName.Name = "HostName";
            this.HostName.ReadOnly = true;
            this.HostName.Width = 150;
            //
            // RS232rate
            //
            this.RS232rate.HeaderText = "Baudrate";
            this.RS232rate.Name = "RS232rate";
            this.RS232rate.ReadOnly = true;
            this.RS232rate.Width = 70;
            // 
            // GroupID
            //
            this.GroupID.HeaderText = "Group ID";
            this.GroupID.Name = "GroupID";
            this.GroupID.ReadOnly = true;
            this.GroupID.Width = 180;
            // 
            // InformationForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(606, 173);
            this.Controls.Add(this.lbError);
            this.Controls.Add(this.GrInformation);
            this.Controls.Add(this.menuSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MainMenuStrip = this.menuSave;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InformationForm";
            this.Text = "InformationForm";
            this.menuSave.ResumeLayout(false);
            this.menuSave.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrInformation)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public InformationForm()
        {
            this.InitializeComponent();
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            saveFileDialog1.Filter = "csv files (*.csv)|*.csv";    //Set the dialog filter to only allow CSV file format
            // Nothing is written if the user cancels the dialog.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                //Get the file name for writing file
                System.IO.StreamWriter sw = new System.IO.StreamWriter(saveFileDialog1.FileName);
                // The finally block closes the writer even if building or writing a line throws.
                try
                {
                    //Pass the header text to a string
                    string rowtext = "";
                    //get all the header text from datagridview
                    for (int i = 1; i < GrInformation.Columns.Count + 1; i++)
                    {
                        if (rowtext == "")
                        {
                            //the first header will no comma(,) needed
                            rowtext = GrInformation.Columns[i - 1].HeaderText;
                        }
                        else
                        {
                            //cancanate next header
                            rowtext = rowtext + "," + GrInformation.Columns[i - 1].HeaderText;
                        }
                    }
                    //write the text into file
                    sw.WriteLine(rowtext);
                    // Since AllowUserToAddRows is false there is no blank new-row placeholder, so
                    // every counted row is written.
                    for (int i = 0; i < (GrInformation.Rows.Count ); i++)
                    {
                        //clear the text
                        string str = "";
                        for (int j = 0; j < GrInformation.Rows[i].Cells.Count; j++)
                        {
                            // Only the first cell has no leading comma, so an empty cell still keeps
                            // its column. For example, cells "", "A" give ",A".
                            if (j == 0)
                            {
                                //the first value will no comma(,) needed
                                str = GrInformation.Rows[i].Cells[j].Value.ToString();
                            }
                            else
                            {
                                //cancanate next value and separate with comma(,)
                                str = str + "," + GrInformation.Rows[i].Cells[j].Value.ToString();
                            }
                        }
                        sw.WriteLine(str);
                    }
                }
                finally
                {
                    //close the stream
                    sw.Close();
                }
            }
        }

        private void GrInformation_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }
    }
}
