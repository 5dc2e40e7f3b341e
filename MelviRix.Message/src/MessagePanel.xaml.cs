/*
 * Provides the content shown inside MessageDialog: an icon, the message text and an optional
 * checkbox. The dialog title and the icon are chosen from the message type, and the icon is read
 * from the application's first merged resource dictionary. The panel binds to itself, and the
 * constructor fills every value before setting the DataContext. Only IsOptionVisible raises change
 * notification, through the derived OptionVisibility.
 */
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelviRix.Message
{
    /// <summary>
    /// MessagePanel.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessagePanel : UserControl, INotifyPropertyChanged
    {
        public MessageType MsgType { get; private set; }
        public string Message { get; private set; }
        /// <summary>
        /// Each key must be an ImageBrush in the first merged dictionary; a missing key or another
        /// type makes this throw.
        /// </summary>
        public ImageSource ImagePath
        {
            get
            {
                ImageSource imageSource = null;

                if (MsgType == MessageType.Error)
                {
                    imageSource = ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["error_32"]).ImageSource;
                }
                else if (MsgType == MessageType.Warning)
                {
                    imageSource = ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["warning_32"]).ImageSource;
                }
                else
                {
                    // Any type other than Error or Warning gets the information icon.
                    imageSource = ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["information_32"]).ImageSource;
                }
                
                return imageSource;
            }
        }
        public string DialogTitle
        {
            get
            {
                string title = "";

                if (MsgType == MessageType.Error)
                {
                    title = ResourceHelper.Helper.GetString("IDS_Error");
                }
                else if (MsgType == MessageType.Warning)
                {
                    title = ResourceHelper.Helper.GetString("IDS_Warning");
                }
                else
                {
                    // The same fallback as the icon: anything not Error or Warning is titled as
                    // information.
                    title = ResourceHelper.Helper.GetString("IDS_Information");
                }

                return title;
            }
        }

        /// <summary>
        /// Has no change notification; ShowMessageWithHideNext reads it after the dialog closes.
        /// </summary>
        public bool IsOptionChecked { get; set; }
        public Visibility OptionVisibility
        {
            get { return IsOptionVisible == true ? Visibility.Visible : Visibility.Collapsed; }
        }
        /// <summary>
        /// Callers set this after the constructor has bound the panel, so the checkbox's bound
        /// OptionVisibility is told of each change.
        /// </summary>
        public bool IsOptionVisible
        {
            get { return isOptionVisible; }
            set
            {
                isOptionVisible = value;
                // No handler is attached until something binds, as when the constructor sets this.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("OptionVisibility"));
                }
            }
        }
        private bool isOptionVisible;

        public event PropertyChangedEventHandler PropertyChanged;

        public MessagePanel(MessageType type, string message)
        {
            InitializeComponent();

            this.MsgType = type;
            this.Message = message;
            this.IsOptionChecked = false;
            this.IsOptionVisible = false;

            // Set last, so the bindings see the type, text and option values already in place.
            this.DataContext = this;
        }
    }
}
