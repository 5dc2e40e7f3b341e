using System.Reflection;
using System.Windows.Controls;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// AboutPanel.xaml 的互動邏輯: software name, version and copyright
    /// </summary>
    public partial class AboutPanel : UserControl
    {
        public AboutPanel()
        {
            InitializeComponent();
            tbSoftware.Text = Resource.IDS_SoftwareName + ": WT-CAN Ver " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }
    }
}
