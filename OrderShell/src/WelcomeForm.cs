using System.Windows.Forms;

namespace OrderShell
{
    /// <summary>
    /// 启动画面，首次加载网页后由 MainForm 关闭
    /// </summary>
    public partial class WelcomeForm : Form
    {
        public WelcomeForm()
        {
            InitializeComponent();
        }
    }
}
