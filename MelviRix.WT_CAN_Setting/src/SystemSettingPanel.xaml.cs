/*
 * A settings panel bound to its own SystemSettingPanelDataModel. RestoreData copies the stored
 * language into the model. StoreData first records whether the language differs and then gives the
 * model's AppearanceSetting object to the ViewSetting. The English and Chinese handlers only
 * change the note text.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// SystemSettingPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class SystemSettingPanel : UserControl
    {
        private SystemSettingPanelDataModel dataModel;

        public bool IsLanguageChanged
        {
            get { return dataModel.IsLanguageChanged; }
        }

        public SystemSettingPanel()
        {
            InitializeComponent();

            dataModel = new SystemSettingPanelDataModel();
            this.DataContext = dataModel;
        }

        public void StoreData(ViewSetting setting)
        {
            // This must run before the assignment below; afterwards both sides would be the same
            // object and the comparison would always be false.
            dataModel.CheckSettingChanged(setting.UISetting);
            // The ViewSetting now holds the model's own object, so later edits made in this panel
            // also reach it.
            setting.UISetting = dataModel.UISetting;
        }

        public void RestoreData(ViewSetting setting)
        {
            dataModel.CloneSetting(setting.UISetting);
            this.DataContext = dataModel;
        }

        private void OnEnglish(object sender, RoutedEventArgs e)
        {
            note.Content = "* Note: become effective after restarting the program.";
        }

        private void OnChinese(object sender, RoutedEventArgs e)
        {
            note.Content = "*注：重启程序后生效。";
        }
    }
}
