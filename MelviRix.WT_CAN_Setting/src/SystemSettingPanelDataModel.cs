/*
 * Holds the panel's editable AppearanceSetting, created in the constructor, and a flag for whether
 * the language changed. CloneSetting copies only Language into that instance and ignores null.
 * CheckSettingChanged compares a given setting's language with it. PropertyChanged is declared for
 * binding but never raised here.
 */
using System.ComponentModel;

namespace MelviRix.WT_CAN_Setting
{
    internal class SystemSettingPanelDataModel : INotifyPropertyChanged
    {
        public AppearanceSetting UISetting { get; set; }
        public bool IsLanguageChanged { get; private set; }

        public SystemSettingPanelDataModel()
        {
            IsLanguageChanged = false;
            UISetting = AppearanceSetting.CreateNewAppearanceSetting();
        }

        public void CloneSetting(AppearanceSetting setting)
        {
            if (setting != null)
            {
                UISetting.Language = setting.Language;
            }
        }

        /// <summary>
        /// The setting passed in must not be null, since its Language is read directly.
        /// </summary>
        public void CheckSettingChanged(AppearanceSetting setting)
        {
            IsLanguageChanged = setting.Language != UISetting.Language;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
