/*
 * A window that hides itself while it initializes, before the base call raises the Initialized
 * event.
 */
namespace PanelManager
{
    using System.Windows;

    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            this.Hide();

            base.OnInitialized(e);
        }
    }
}
