/*
 * Builds a modal dialog like MessageBox but with captions supplied by the caller. Show first moves
 * the call to the UI thread when needed, then builds the form. The form maps the buttons value to
 * an ordered list of DialogResults, pairs each with the caption at the same index, and picks the
 * default button from defaultButton. Clicking a button closes the dialog, and ShowDialog returns
 * that button's DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OrderShell
{
    /// <summary>
    /// 与 MessageBox 相同的模态对话框，按钮文字可自定义
    /// </summary>
    public partial class MessageBoxEx : Form
    {
        private MessageBoxEx(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string[] buttonTexts)
        {
            InitializeComponent();
            this.Text = caption;
            this.lblText.Text = text;
            // GetIcon gives null for None, which leaves the picture empty; the ?. operator keeps
            // that case from throwing.
            this.picIcon.Image = GetIcon(icon)?.ToBitmap();
            var results = GetResults(buttons);
            for (int i = 0; i < results.Length; i++)
            {
                // buttonTexts needs at least as many entries as there are results, for example 3
                // for YesNoCancel, or indexing throws; extra texts are ignored.
                this.pnlButtons.Controls.Add(new Button { Text = buttonTexts[i], DialogResult = results[i], AutoSize = true });
            }
            // Button1、Button2、Button3 的值为 0、0x100、0x200
            var button = (Button)this.pnlButtons.Controls[(int)defaultButton >> 8];
            // AcceptButton makes Enter click this button, and ActiveControl gives it focus when
            // the dialog opens.
            this.AcceptButton = button;
            this.ActiveControl = button;
        }

        /// <summary>
        /// 按钮依次显示 buttonTexts 中的文字，例如 YesNo 为 Yes、No，YesNoCancel 为 Yes、No、Cancel。
        /// 可在任意线程调用：不在界面线程时交给界面线程显示。
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string[] buttonTexts)
        {
            // The first open form is used as the UI-thread target; with no open form, the dialog
            // shows on the calling thread without an owner.
            var owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (owner != null && owner.InvokeRequired)
            {
                // Invoke blocks until the UI thread finishes the nested Show, which then takes the
                // direct path because InvokeRequired is false there.
                return (DialogResult)owner.Invoke(new Func<DialogResult>(() => Show(text, caption, buttons, icon, defaultButton, buttonTexts)));
            }
            using (var box = new MessageBoxEx(text, caption, buttons, icon, defaultButton, buttonTexts))
            {
                return box.ShowDialog();
            }
        }

        private static DialogResult[] GetResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    // The order of each array sets the on-screen order of the buttons and which
                    // caption each one gets.
                    return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new[] { DialogResult.Retry, DialogResult.Cancel };
                default:
                    // OK, and any value not listed above, gets a single OK button.
                    return new[] { DialogResult.OK };
            }
        }

        private static Icon GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand:
                    return SystemIcons.Hand;
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                case MessageBoxIcon.Exclamation:
                    return SystemIcons.Exclamation;
                case MessageBoxIcon.Asterisk:
                    return SystemIcons.Asterisk;
                default:
                    return null;
            }
        }
    }
}
