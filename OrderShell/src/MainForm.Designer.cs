namespace OrderShell
{
    partial class MainForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.notifyMenuStartup = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyMenuShow = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyMenuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.notifyContextMenuStrip;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "订单管理系统";
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // notifyContextMenuStrip
            // 
            this.notifyContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.notifyMenuStartup,
            this.notifyMenuShow,
            this.notifyMenuExit});
            this.notifyContextMenuStrip.Name = "notifyContextMenuStrip";
            this.notifyContextMenuStrip.Size = new System.Drawing.Size(117, 70);
            // 
            // notifyMenuStartup
            // 
            this.notifyMenuStartup.Name = "notifyMenuStartup";
            this.notifyMenuStartup.ShowShortcutKeys = false;
            this.notifyMenuStartup.Size = new System.Drawing.Size(116, 22);
            this.notifyMenuStartup.Text = "开机启动";
            this.notifyMenuStartup.Click += new System.EventHandler(this.notifyMenuStartup_Click);
            // 
            // notifyMenuShow
            // 
            this.notifyMenuShow.Name = "notifyMenuShow";
            this.notifyMenuShow.Size = new System.Drawing.Size(116, 22);
            this.notifyMenuShow.Text = "显示";
            this.notifyMenuShow.Click += new System.EventHandler(this.notifyMenuShow_Click);
            // 
            // notifyMenuExit
            // 
            this.notifyMenuExit.Name = "notifyMenuExit";
            this.notifyMenuExit.Size = new System.Drawing.Size(116, 22);
            this.notifyMenuExit.Text = "退出";
            this.notifyMenuExit.Click += new System.EventHandler(this.notifyMenuExit_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.notifyContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip notifyContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem notifyMenuShow;
        private System.Windows.Forms.ToolStripMenuItem notifyMenuExit;
        private System.Windows.Forms.ToolStripMenuItem notifyMenuStartup;
    }
}
