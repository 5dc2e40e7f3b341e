using System.IO;
using System.Windows;
using System.Windows.Controls;
using MelviRix.SerialNo;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// AuthManagePanel.xaml 的互動邏輯: registered licences and their registration
    /// </summary>
    public partial class AuthManagePanel : UserControl
    {
        public AuthManagePanel()
        {
            InitializeComponent();
        }

        public void Setup()
        {
            lbSerialNo.ItemsSource = null;
            lbSerialNo.ItemsSource = AuthManager.SerialNumbers;
        }

        /// <summary>
        /// Copies the chosen licence file into the licence folder and reloads the licences.
        /// </summary>
        private void OnRegistClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();
            if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Directory.CreateDirectory(AuthManager.GetAuthFolder());
                File.Copy(openFileDlg.FileName, Path.Combine(AuthManager.GetAuthFolder(), Path.GetFileName(openFileDlg.FileName)), true);
                AuthManager.LoadAuthFile();
                Setup();
            }
        }
    }
}
