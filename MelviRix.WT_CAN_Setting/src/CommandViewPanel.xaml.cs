/*
 * A WPF control for picking a command in two steps. The first list chooses a CommandParameter. The
 * second list shows that parameter's element values, and choosing one rebuilds the grid of
 * per-channel commands for that element. Setup makes the control its own DataContext and selects
 * the first command, and the Parameter1 setter rebuilds the second list. The second-list position
 * is kept in static fields that every instance shares, one field per group of first-list indexes.
 * Context-menu handlers copy the selected row's encoding to the clipboard.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// CommandViewPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class CommandViewPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// These are static, so a remembered position outlives the panel and is shared by all
        /// instances: one field serves first-list indexes 0 to 2, one serves 3, and one serves 4.
        /// </summary>
        private static int SelectedElementIndex = 0;
        private static int SelectedSpeedIndex = 0;
        private static int SelectedTorqueIndex = 0;

        private List<CommandParameter> commandItems;
        #region Parameter1
        private CommandParameter commandParameter;
        /// <summary>
        /// Assigning a value rebuilds Parameter2List and re-picks Parameter2 through
        /// UpdateParameter2; no change notice is raised for Parameter1 itself.
        /// </summary>
        public CommandParameter Parameter1 {
            get { return commandParameter; }
            set {
                commandParameter = value;
                UpdateParameter2();
            }
        }
        /// <summary>
        /// Which remembered-index field UpdateParameter2 and OnParameter2SelectionChanged read or
        /// write depends on this value.
        /// </summary>
        public int Parameter1Index { get; set; }
        #endregion Parameter1

        #region Parameter2
        public int Parameter2Index { get; set; }
        public ParameterDisp Parameter2 { get; set; }

        public List<CommandParameter> Parameter1Items
        {
            get { return commandItems; }
        }

        private List<ParameterDisp> parameter2List;
        public List<ParameterDisp> Parameter2List {
            get { return parameter2List; }
            set { 
                parameter2List = value; 
                OnPropertyChanged("Parameter2List");
            }
        }
        #endregion Parameter2

        #region CommandChannelList
        public ObservableCollection<CommandChannel> CommandChannelList { get; set; }
        #endregion CommandChannelList

        public CommandViewPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null or empty list leaves the control untouched and its DataContext unset.
        /// </summary>
        public void Setup(List<CommandParameter> commandItems)
        {
            if ((commandItems != null) && (commandItems.Count > 0))
            {
			    this.commandItems = commandItems;

                // This comes before Parameter1 is assigned so that the Parameter2List and
                // Parameter2 notices reach bindings that already point at this control.
                this.DataContext = this;

                Parameter1 = commandItems[0];
                Parameter2Index = SelectedElementIndex;
            }
        }

        /// <summary>
        /// Every entry shares the command's Parameter2Disp name and ElementParameterIndex and
        /// differs only in its element text. A command without elements gets one "-" entry with
        /// index -1, and the combo box is disabled.
        /// </summary>
        private void UpdateParameter2()
        {
            if (commandParameter != null)
            {
                List<ParameterDisp> list = new List<ParameterDisp>();
                if ((commandParameter.ElementParameterList != null) && (commandParameter.ElementParameterList.Count > 0))
                {
                    foreach (string elementParameter in commandParameter.ElementParameterList)
                    {
                        ParameterDisp parameterItem = new ParameterDisp(commandParameter.Parameter2Disp, commandParameter.ElementParameterIndex, elementParameter);
                        list.Add(parameterItem);
                    }
                    cbParameter2.IsEnabled = true;
                }
                else
                {
                    ParameterDisp parameterItem = new ParameterDisp("", -1, "-");
                    list.Add(parameterItem);
                    cbParameter2.IsEnabled = false;
                }
                Parameter2List = list;

                // The saved position matches the first-list group, so with Parameter1Index 3 and
                // SelectedSpeedIndex 2 the third entry is chosen; an index above 4 falls back to
                // 0.
                int selected = 0;
                if (Parameter1Index <= 2)
                {
                    selected = SelectedElementIndex;
                }
                else if (Parameter1Index == 3)
                {
                    selected = SelectedSpeedIndex;
                }
                else if (Parameter1Index == 4)
                {
                    selected = SelectedTorqueIndex;
                }

                // An index remembered from a device with more elements takes the first entry.
                Parameter2 = selected < list.Count ? list[selected] : list[0];
                OnPropertyChanged("Parameter2");
            }
        }

        /// <summary>
        /// Records the new position in the field for the current first-list group, then wraps each
        /// channel of the command with the chosen element's index and text. A new collection
        /// replaces the old one, so the notice is needed for the grid to pick it up.
        /// </summary>
        private void OnParameter2SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Parameter2Index is -1 while the combo box has no selection, and nothing is recorded
            // or rebuilt then.
            if ((commandParameter != null) && (commandParameter.CommandChannelList != null) && (Parameter2Index != -1) && (Parameter2 != null))
            {
                if (Parameter1Index <= 2)
                {
                    SelectedElementIndex = Parameter2Index;
                }
                else if (Parameter1Index == 3)
                {
                    SelectedSpeedIndex = Parameter2Index;
                }
                else if (Parameter1Index == 4)
                {
                    SelectedTorqueIndex = Parameter2Index;
                }

                CommandChannelList = new ObservableCollection<CommandChannel>();

                foreach (CommandChannel channel in Parameter1.CommandChannelList)
                {
                    CommandChannel channelDisp = new CommandChannel(channel, Parameter2.ElementParameterIndex, Parameter2.ElementParameter);
                    CommandChannelList.Add(channelDisp);
                }
                OnPropertyChanged("CommandChannelList");
            }
        }

        /// <summary>
        /// Copies the plain encoding of the selected grid row and does nothing when no row is
        /// selected.
        /// </summary>
        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            CommandChannel channel = commandDataGrid.SelectedValue as CommandChannel;
            if ((channel != null) && (channel.CommandEncoding != null))
            {
                Clipboard.SetDataObject(channel.CommandEncoding);
            }
        }

        /// <summary>
        /// The same as OnCopyClick, but copies the hex form.
        /// </summary>
        private void OnCopyHexClick(object sender, RoutedEventArgs e)
        {
            CommandChannel channel = commandDataGrid.SelectedValue as CommandChannel;
            if ((channel != null) && (channel.CommandEncodingHex != null))
            {
                Clipboard.SetDataObject(channel.CommandEncodingHex);
            }
        }

        /// <summary>
        /// Marking the event handled keeps a right-click on the header from routing further.
        /// </summary>
        private void OnHeaderMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A right-click with nothing selected selects the first row, so the copy handlers, which
        /// read SelectedValue, have a row to work on.
        /// </summary>
        private void OnCommandDataGridMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (commandDataGrid.SelectedIndex == -1)
            {
                commandDataGrid.SelectedIndex = 0;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
