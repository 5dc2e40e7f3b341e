/*
 * Runs the WPF panel that assigns measurement function channels to an ordered list of CAN rows,
 * and acts as the drag-and-drop target between the function grid and the CAN grid. All state lives
 * on a DeviceUnit: ButtonVisible and ButtonSelected are bit masks with one bit per element, Sigma,
 * Other and Motor group, and the CAN row list itself is stored on the unit. Setup must run first:
 * it builds allFunctionChannelList, a catalog with one entry per parameter per group, and
 * UpdateFunctionViewChannel turns that catalog into the list shown in the function grid, with one
 * row per distinct parameter. Every edit goes through AddCANChannel, DelCANChannel or a drop, and
 * ends with UpdateCANChannelParameter, which prunes rows and reassigns message IDs and start bits
 * by position. Optional fixed rows are inserted at the top, and FixedConfigCount keeps inserts and
 * drops below them.
 */
using GongSolutions.Wpf.DragDrop;
using MelviRix.Message;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WT_CAN_Setting {

    /// <summary>
    /// CAN通道选择面板视图数据模型
    /// </summary>
    class CANChannelSelectPanelDataModel : INotifyPropertyChanged, IDropTarget {

        /// <summary>
        /// 设备单元
        /// </summary>
        public DeviceUnit deviceUnit;

        /// <summary>
        /// 最大CAN通道数量
        /// </summary>
        private int maxCANChannelCount;

        /// <summary>
        /// 全部功能通道列表
        /// </summary>
        private ObservableCollection<ChannelBase> allFunctionChannelList { get; set; }

        /// <summary>
        /// CAN通道列表
        /// </summary>
        public ObservableCollection<FunctionChannel> CANChannelListView {
            get {
                // The row list is read straight from deviceUnit and this model keeps no copy.
                // Assigning a new list here raises no notification, so InitCANChannel and Setup
                // raise "CANChannelListView" themselves. Both accessors need deviceUnit to be set,
                // which Setup guarantees.
                return deviceUnit.CANChannelList;
            }
            set {
                deviceUnit.CANChannelList = value;
            }
        }

        #region 功能显示

        /// <summary>
        /// 是否显示第1组元素
        /// </summary>
        public Visibility IsElement1Visible {
            get {
                // Each visibility property tests one bit of ButtonVisible: bits 0 to 6 for element
                // groups 1 to 7, bits 7 to 9 for Sigma A to C, and bits 11 to 14 for Motor 1 to 4.
                // Bit 10 belongs to Other and has no visibility property. None of these properties
                // raise PropertyChanged, so this class never pushes a changed ButtonVisible to
                // bindings.
                int bit = deviceUnit.ButtonVisible & 0x0001;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示第2组元素
        /// </summary>
        public Visibility IsElement2Visible {
            get {
                // Moving the masked bit down to position 0 lets one comparison with 0x0001 serve
                // every group. For example, ButtonVisible 0x0006 gives (0x0006 & 0x0002) >> 1 = 1,
                // so group 2 is Visible.
                int bit = (deviceUnit.ButtonVisible & 0x0002) >> 1;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示第3组元素
        /// </summary>
        public Visibility IsElement3Visible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x0004) >> 2;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示第4组元素
        /// </summary>
        public Visibility IsElement4Visible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x0008) >> 3;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示第5组元素
        /// </summary>
        public Visibility IsElement5Visible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x0010) >> 4;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示第6组元素
        /// </summary>
        public Visibility IsElement6Visible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x0020) >> 5;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示第7组元素
        /// </summary>
        public Visibility IsElement7Visible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x0040) >> 6;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示A组Sigma
        /// </summary>
        public Visibility IsSigmaAVisible {
            get {
                // Sigma A is bit 7, directly after the seven element bits. AddCANChannel derives
                // the Sigma letter from this same bit position (7 + 58 = 65, "A" in ASCII).
                int bit = (deviceUnit.ButtonVisible & 0x0080) >> 7;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示B组Sigma
        /// </summary>
        public Visibility IsSigmaBVisible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x0100) >> 8;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示C组Sigma
        /// </summary>
        public Visibility IsSigmaCVisible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x0200) >> 9;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示Motor1
        /// </summary>
        public Visibility IsMotor1Visible {
            get {
                // Motor bits start at 11 and skip bit 10, which is Other's. AddCANChannel labels a
                // motor row with its bit number minus 10, so this bit gives motor label 1.
                int bit = (deviceUnit.ButtonVisible & 0x0800) >> 11;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示Motor2
        /// </summary>
        public Visibility IsMotor2Visible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x1000) >> 12;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示Motor3
        /// </summary>
        public Visibility IsMotor3Visible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x2000) >> 13;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 是否显示Motor4
        /// </summary>
        public Visibility IsMotor4Visible {
            get {
                int bit = (deviceUnit.ButtonVisible & 0x4000) >> 14;
                if (bit == 0x0001) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        #endregion

        #region 功能被选中

        /// <summary>
        /// 第1组元素是否被选中
        /// </summary>
        public bool IsElement1Selected {
            get {
                // The Selected properties mirror the Visible ones on ButtonSelected, with the same
                // bit per group; bit 10 is Other. Elsewhere a group counts as enabled only when
                // its bit is set in both masks.
                int bit = deviceUnit.ButtonSelected & 0x0001;
                return bit == 0x0001;
            }
            set {
                // Setting ORs the bit in and clearing ANDs with its complement, so the bits of
                // other groups are kept. For example, ButtonSelected 0x0005 with value false gives
                // 0x0005 & ~0x0001 = 0x0004.
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0001;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0001;
                }

                // Only this property's own change is announced. Neither FunctionChannelListView
                // nor the CAN rows are rebuilt here, so they show the new bit only after
                // UpdateFunctionViewChannel or UpdateCANChannelParameter next runs.
                OnPropertyChanged("IsElement1Selected");
            }
        }

        /// <summary>
        /// 第2组元素是否被选中
        /// </summary>
        public bool IsElement2Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0002) >> 1;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0002;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0002;
                }

                OnPropertyChanged("IsElement2Selected");
            }
        }

        /// <summary>
        /// 第3组元素是否被选中
        /// </summary>
        public bool IsElement3Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0004) >> 2;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0004;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0004;
                }

                OnPropertyChanged("IsElement3Selected");
            }
        }

        /// <summary>
        /// 第4组元素是否被选中
        /// </summary>
        public bool IsElement4Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0008) >> 3;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0008;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0008;
                }

                OnPropertyChanged("IsElement4Selected");
            }
        }

        /// <summary>
        /// 第5组元素是否被选中
        /// </summary>
        public bool IsElement5Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0010) >> 4;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0010;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0010;
                }

                OnPropertyChanged("IsElement5Selected");
            }
        }

        /// <summary>
        /// 第6组元素是否被选中
        /// </summary>
        public bool IsElement6Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0020) >> 5;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0020;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0020;
                }

                OnPropertyChanged("IsElement6Selected");
            }
        }

        /// <summary>
        /// 第7组元素是否被选中
        /// </summary>
        public bool IsElement7Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0040) >> 6;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0040;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0040;
                }

                OnPropertyChanged("IsElement7Selected");
            }
        }

        /// <summary>
        /// A组Sigma是否被选中
        /// </summary>
        public bool IsSigmaASelected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0080) >> 7;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0080;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0080;
                }

                OnPropertyChanged("IsSigmaASelected");
            }
        }

        /// <summary>
        /// B组Sigma是否被选中
        /// </summary>
        public bool IsSigmaBSelected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0100) >> 8;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0100;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0100;
                }

                OnPropertyChanged("IsSigmaBSelected");
            }
        }

        /// <summary>
        /// C组Sigma是否被选中
        /// </summary>
        public bool IsSigmaCSelected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0200) >> 9;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0200;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0200;
                }

                OnPropertyChanged("IsSigmaCSelected");
            }
        }

        /// <summary>
        /// Other是否被选中
        /// </summary>
        public bool IsOtherSelected {
            get {
                // Other has a selection bit (bit 10, 0x0400) but no visibility property.
                // UpdateFunctionViewChannel tests only this selected bit for Other, while the
                // private AddCANChannel and IsCANChannelInvalid also read bit 10 of ButtonVisible.
                int bit = (deviceUnit.ButtonSelected & 0x0400) >> 10;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0400;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0400;
                }

                OnPropertyChanged("IsOtherSelected");
            }
        }

        /// <summary>
        /// Motor1是否被选中
        /// </summary>
        public bool IsMotor1Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x0800) >> 11;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x0800;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x0800;
                }

                OnPropertyChanged("IsMotor1Selected");
            }
        }

        /// <summary>
        /// Motor2是否被选中
        /// </summary>
        public bool IsMotor2Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x1000) >> 12;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x1000;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x1000;
                }

                OnPropertyChanged("IsMotor2Selected");
            }
        }

        /// <summary>
        /// Motor3是否被选中
        /// </summary>
        public bool IsMotor3Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x2000) >> 13;
                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x2000;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x2000;
                }

                OnPropertyChanged("IsMotor3Selected");
            }
        }

        /// <summary>
        /// Motor4是否被选中
        /// </summary>
        public bool IsMotor4Selected {
            get {
                int bit = (deviceUnit.ButtonSelected & 0x4000) >> 14;

                return bit == 0x0001;
            }
            set {
                if (value) {
                    deviceUnit.ButtonSelected |= 0x4000;
                }
                else {
                    deviceUnit.ButtonSelected &= ~0x4000;
                }

                OnPropertyChanged("IsMotor4Selected");
            }
        }

        #endregion

        #region Fixed信息

        /// <summary>
        /// Fixed CAN信息的配置数量
        /// </summary>
        public int FixedConfigCount {
            get {
                // Returns 0 when fixed rows are off. This lets every index offset by
                // FixedConfigCount work the same in both modes: index clamping in AddCANChannel,
                // the drag checks, trimming in Setup and numbering in UpdateCANChannelParameter.
                if (AddFixedChannel) {
                    return DeviceUnit.fixedConfigCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// 是否添加Fixed CAN信息
        /// </summary>
        public bool AddFixedChannel {
            get {
                return deviceUnit.AddFixedChannel;
            }
            set {
                // The flag is written before UpdateCANFixedChannel runs, because that method reads
                // AddFixedChannel to decide whether to insert or remove fixed rows. It may write
                // the flag back if the user declines its warning. This setter does not raise
                // PropertyChanged on its own.
                deviceUnit.AddFixedChannel = value;
                UpdateCANFixedChannel();
            }
        }

        #endregion

        /// <summary>
        /// UpdateFunctionViewChannel replaces this with a new collection each time and announces it
        /// by name. Its rows come from AddFunctionChannel(List&lt;ChannelBase&gt;): one per
        /// distinct parameter key, each carrying the list of groups it can still go to.
        /// </summary>
        public ObservableCollection<ChannelBase> FunctionChannelListView { get; set; }

        /// <summary>
        /// 是否显示已使用的功能通道
        /// </summary>
        public bool DispUsedFunctionChannel {
            get {
                // The unit stores the inverse flag, so true here means channels already used stay
                // listed. AddFunctionChannel(ChannelTypes) filters the catalog only when this is
                // false.
                return !deviceUnit.HideUsedFunctionChannel;
            }
            set {
                deviceUnit.HideUsedFunctionChannel = !value;
                OnPropertyChanged("DispUsedFunctionChannel");
                // The function list is rebuilt at once so the filter takes effect without a
                // further call. This needs allFunctionChannelList, which only Setup builds.
                UpdateFunctionViewChannel();
            }
        }

        /// <summary>
        /// 设置设备单元
        /// </summary>
        /// <param name="deviceUnit"></param>
        public void Setup(DeviceUnit deviceUnit) {
            // A null argument is replaced with a new DeviceUnit, so every later member can
            // dereference deviceUnit without checking it.
            if(deviceUnit == null) {
                deviceUnit = new DeviceUnit();
            }

            this.deviceUnit = deviceUnit;

            // A non-empty row list already on the unit is kept. Only a missing or empty list is
            // rebuilt, and rebuilding also inserts the fixed rows when AddFixedChannel is set.
            if(CANChannelListView == null || CANChannelListView.Count == 0) {
                InitCANChannel();
            }

            // Rows beyond the limit from GetCANChannelMaxCount, plus the fixed rows, are cut off.
            // Removing at the same index repeatedly drops the tail. For example, with a limit of
            // 10, FixedConfigCount 2 and 15 rows, indices 12 to 14 go and 12 rows remain.
            maxCANChannelCount = GetCANChannelMaxCount();
            while(CANChannelListView.Count > maxCANChannelCount + FixedConfigCount) {
                CANChannelListView.RemoveAt(maxCANChannelCount + FixedConfigCount);
            }

            // The order matters. Rows are pruned and renumbered first, then the catalog is built,
            // and only then the function view, because UpdateFunctionViewChannel reads both the
            // catalog and the current rows.
            UpdateCANChannelParameter();
            UpdateAllFunctionChannel();
            UpdateFunctionViewChannel();
            OnPropertyChanged("CANChannelListView");
        }

        /// <summary>
        /// 更新可用通道
        /// </summary>
        public void UpdateFunctionViewChannel() {
            // Does nothing before Setup has set deviceUnit. Otherwise a new collection replaces
            // the old one instead of clearing it, and bindings pick it up from the notification
            // raised at the end.
            if (deviceUnit != null) {                
                FunctionChannelListView = new ObservableCollection<ChannelBase>();

                // 元素
                bool elementEnable = false;
                // A group type is offered if at least one of its bits is set in both ButtonVisible
                // and ButtonSelected, and the loop stops at the first such bit. For example, with
                // element bits visible 0x007F and selected 0x0004, bit 2 matches and Element
                // channels are listed.
                for (int i = DeviceUnit.elementStart; i < DeviceUnit.sigmaStart; i++) {
                    elementEnable = ((deviceUnit.ButtonVisible >> i) & 0x0001) == 0x0001
                        && ((deviceUnit.ButtonSelected >> i) & 0x0001) == 0x0001;
                    if (elementEnable) {
                        break;
                    }
                }
                if (elementEnable) {
                    AddFunctionChannel(ChannelTypes.Element);
                }

                // Sigma
                bool sigmaEnable = false;
                for (int i = DeviceUnit.sigmaStart; i < DeviceUnit.otherStart; i++) {
                    sigmaEnable = ((deviceUnit.ButtonVisible >> i) & 0x0001) == 0x0001
                        && ((deviceUnit.ButtonSelected >> i) & 0x0001) == 0x0001;
                    if (sigmaEnable) {
                        break;
                    }
                }
                if (sigmaEnable) {
                    AddFunctionChannel(ChannelTypes.Sigma);
                }

                // Other
                if (((deviceUnit.ButtonSelected >> DeviceUnit.otherStart) & 0x0001) == 0x0001) {
                    // Other is added when its selected bit alone is set; no visibility bit is read
                    // here.
                    AddFunctionChannel(ChannelTypes.Other);
                }

                // Motor
                bool motorEnable = false;
                // Motor bits run from motorStart up to, but not including, motorEnd, in the same
                // way as the element and Sigma ranges above.
                for (int i = DeviceUnit.motorStart; i < DeviceUnit.motorEnd; i++) {
                    motorEnable = ((deviceUnit.ButtonVisible >> i) & 0x0001) == 0x0001
                        && ((deviceUnit.ButtonSelected >> i) & 0x0001) == 0x0001;
                    if (motorEnable) {
                        break;
                    }
                }
                if (motorEnable) {
                    AddFunctionChannel(ChannelTypes.Motor);
                }

                // Each AddFunctionChannel call appends, so the function list groups Element
                // entries first, then Sigma, Other and Motor. The single notification covers the
                // whole rebuild.
                OnPropertyChanged("FunctionChannelListView");
            }
        }

        /// <summary>
        /// 添加所有可用功能通道到CAN通道列表
        /// </summary>
        public void AddAllFunctionToCANChannel() {
            // A null index makes each new row append at the end instead of being inserted at a
            // position. Limit errors are shown by AddCANChannel itself.
            AddCANChannel(FunctionChannelListView, null);
        }

        #region CAN通道编辑

        /// <summary>
        /// 添加CAN通道（未使用的CAN通道）
        /// </summary>
        /// <param name="channelList"></param>
        public void AddCANChannel(ObservableCollection<ChannelBase> channelList, int? index = null) {
            if (index != null) {
                // A requested position above the fixed rows is moved to just below them. For
                // example, with FixedConfigCount 2, a drop at index 0 becomes index 2.
                if(index < FixedConfigCount) {
                    index = FixedConfigCount;
                }
            }

            // The limit is checked before anything is added and again after every insertion, so
            // the loops stop as soon as the list is full. The error is kept in err and shown once,
            // at the end.
            ErrorCode err = CheckCanAdded();

            // Element
            if(err == ErrorCode.None) {
                // Each Element channel is tried against every element group in turn, labelled "1",
                // "2" and so on. The private AddCANChannel skips groups that are hidden or
                // unselected and rows already present, so one dragged Element parameter can
                // produce one row per enabled group.
                for (int i = DeviceUnit.elementStart; i < DeviceUnit.sigmaStart; i++) {
                    int sign = i + 1;
                    string signText = sign.ToString();
                    foreach (ChannelBase channel in channelList) {
                        if (channel.ChannelType == ChannelTypes.Element) {
                            bool added = false;
                            if (err == ErrorCode.None) { added = AddCANChannel(i, channel, signText, index); }
                            if (added) {
                                if (index != null) {
                                    // Moving the index on after each insertion keeps the new rows
                                    // in the order they were added, instead of each one landing
                                    // above the previous one.
                                    index = index + 1;
                                }
                                err = CheckCanAdded();
                                if (err != ErrorCode.None) {
                                    break;
                                }
                            }
                        }
                    }
                    if (err != ErrorCode.None) {
                        break;
                    }
                }
            }

            // Sigma
            if (err == ErrorCode.None && deviceUnit.SigmaConfigList != null) {
                // Sigma rows come only from Element or Sigma channels whose parameter key appears
                // in SigmaConfigList. This means an Element channel that matches that list also
                // produces Sigma rows.
                for (int i = DeviceUnit.sigmaStart; i < DeviceUnit.otherStart; i++) {
                    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                    // The byte i + 58 is read as one ASCII character. For the Sigma A bit 7 that
                    // is 65, "A", so the labels are "_SA", "_SB" and "_SC".
                    byte[] byteArray = new byte[] { (byte)(i + 58) };
                    string signText = "_S" + asciiEncoding.GetString(byteArray);
                    foreach (ChannelBase channel in channelList) {
                        if (channel.ChannelType == ChannelTypes.Element
                            || channel.ChannelType == ChannelTypes.Sigma) {
                            // Matching rule used throughout this class: same Parameter; same
                            // ParameterExEnable and, when it is enabled, same ParameterEx; same
                            // HarmonicEnable and, when it is enabled, same Harmonic.
                            if (deviceUnit.SigmaConfigList.Exists(item => {
                                if (item.Parameter == channel.Parameter) {
                                    if (item.ParameterExEnable == channel.ParameterExEnable
                                        && (item.ParameterExEnable ? item.ParameterEx == channel.ParameterEx : !channel.ParameterExEnable)) {
                                        if (item.HarmonicEnable != channel.HarmonicEnable) {
                                            return false;
                                        }
                                        else if (!item.HarmonicEnable) {
                                            return true;
                                        }
                                        else {
                                            return item.Harmonic == channel.Harmonic;
                                        }
                                    }
                                }
                                return false;
                            })) {
                                // The channel is copied and retyped as Sigma, so the caller's
                                // channel is left unchanged and the private AddCANChannel builds a
                                // "SIGM" group name for the copy.
                                ChannelBase ch = new ChannelBase(channel);
                                ch.ChannelType = ChannelTypes.Sigma;
                                bool added = false;
                                if (err == ErrorCode.None) { added = AddCANChannel(i, ch, signText, index); }
                                if (added) {
                                    if(index != null) {
                                        index = index + 1;
                                    }
                                    err = CheckCanAdded();
                                    if (err != ErrorCode.None) {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (err != ErrorCode.None) {
                        break;
                    }
                }
            }

            // Other
            if (err == ErrorCode.None) {
                // Other rows get no name suffix, and every one of them goes to the single Other
                // bit.
                string signText = "";
                foreach (ChannelBase channel in channelList) {
                    if (channel.ChannelType == ChannelTypes.Other) {
                        bool added = false;
                        if (err == ErrorCode.None) { added = AddCANChannel(DeviceUnit.otherStart, channel, signText, index); }
                        if (added) {
                            if (index != null) {
                                index = index + 1;
                            }

                            err = CheckCanAdded();
                            if (err != ErrorCode.None) {
                                break;
                            }
                        }
                    }
                }
            }


            // Motor
            if (err == ErrorCode.None) {
                for (int i = DeviceUnit.motorStart; i < DeviceUnit.motorEnd; i++) {
                    // Motor bits are 11 to 14 in the Visible properties, so subtracting 10 gives
                    // labels 1 to 4.
                    int sign = i - 10;
                    string signText = sign.ToString();
                    foreach (ChannelBase channel in channelList) {
                        if (channel.ChannelType == ChannelTypes.Motor) {
                            bool added = false;
                            if (err == ErrorCode.None) { added = AddCANChannel(i, channel, signText, index); }
                            if (added) {
                                if (index != null) {
                                    index = index + 1;
                                }

                                err = CheckCanAdded();
                                if (err != ErrorCode.None) {
                                    break;
                                }
                            }
                        }
                    }
                    if (err != ErrorCode.None) {
                        break;
                    }
                }
            }

            // Runs even after an error, so the rows added before the limit was reached get
            // numbered. The dialog is shown only after renumbering.
            UpdateCANChannelParameter();
            if (err != ErrorCode.None) {
                MessageDialog.ShowError(Application.Current.MainWindow, err);
            }
        }

        /// <summary>
        /// 删除CAN通道
        /// </summary>
        /// <param name="channelList"></param>
        public void DelCANChannel(ObservableCollection<FunctionChannel> channelList) {
            // Each row is removed by reference, and items not in the list are ignored by Remove.
            // Renumbering and rebuilding the function view are left to the caller.
            if (CANChannelListView != null) {
                foreach (FunctionChannel item in channelList) {
                    CANChannelListView.Remove(item);
                }
            }
        }

        /// <summary>
        /// 初始化CAN通道列表
        /// </summary>
        public void InitCANChannel() {
            // A new list replaces the unit's list. The fixed pair is put back at the top only when
            // AddFixedChannel is set.
            CANChannelListView = new ObservableCollection<FunctionChannel>();
            if (AddFixedChannel) {
                AddFixedCANChannel();
            }
            OnPropertyChanged("CANChannelListView");
        }

        /// <summary>
        /// 更新StartAddress、StartBit、选择高低位
        /// </summary>
        public void UpdateCANChannelParameter() {
            if (CANChannelListView != null) {
                // Rows over the device limit are dropped first. Then rows whose group bit is not
                // visible are dropped; selection is not checked here, so a visible but unselected
                // group keeps its rows.
                DelInvalidCANChannel();

                // 校验
                for (int i = 0; i < CANChannelListView.Count; i++) {
                    if (IsCANChannelInvalid(CANChannelListView[i], false)) {
                        // After a removal, i-- keeps the loop on the same index, which now holds
                        // the next row.
                        CANChannelListView.Remove(CANChannelListView[i]);
                        i--;
                    }
                }

                for (int i = 0; i < CANChannelListView.Count; i++) {
                    int messageID;
                    int startBit;

                    // With fixed rows on, rows 0 and 1 are the send and read-back rows, at
                    // StartAddress and StartAddress + 1 with start bit 0. Their No and MsgName are
                    // left as AddFixedCANChannel set them.
                    if (AddFixedChannel) {
                        if (i == 0) {
                            messageID = deviceUnit.StartAddress;
                            CANChannelListView[i].MessageID = messageID;
                            CANChannelListView[i].StartBit = 0;
                        }
                        else if (i == 1) {
                            messageID = deviceUnit.StartAddress + 1;
                            CANChannelListView[i].MessageID = messageID;
                            CANChannelListView[i].StartBit = 0;
                        }
                        else {
                            // Two data rows share each message, the first at bit 0 and the second
                            // at bit 32, placed after the two fixed messages. For example, with
                            // StartAddress 16 and FixedConfigCount 2: row 2 becomes No "1", ID 18,
                            // bit 0; row 3 becomes No "2", ID 18, bit 32; row 4 becomes No "3",
                            // "MSG_19", bit 0.
                            messageID = (((i - FixedConfigCount) / 2) + deviceUnit.StartAddress + 2);
                            startBit = (((i - FixedConfigCount) % 2) == 0 ? 0 : 32);
                            CANChannelListView[i].No = (i - FixedConfigCount + 1).ToString();
                            CANChannelListView[i].MessageID = messageID;
                            CANChannelListView[i].MsgName = "MSG_" + messageID.ToString("00");
                            CANChannelListView[i].StartBit = startBit;
                        }
                    }
                    else {
                        // Without fixed rows FixedConfigCount is 0, so the start bit depends on i
                        // alone. For example, with StartAddress 5, rows 0 and 1 become "MSG_05" at
                        // bits 0 and 32, and row 2 becomes "MSG_06" at bit 0; the "00" format pads
                        // single-digit IDs.
                        messageID = ((i / 2) + deviceUnit.StartAddress);
                        startBit = (((i - FixedConfigCount) % 2) == 0 ? 0 : 32);
                        CANChannelListView[i].No = (i + 1).ToString();
                        CANChannelListView[i].MessageID = messageID;
                        CANChannelListView[i].MsgName = "MSG_" + messageID.ToString("00");
                        CANChannelListView[i].StartBit = startBit;
                    }

                    // Every row, fixed ones included, takes the unit's current frame format and
                    // endian type, so a change on the unit reaches the rows only at the next
                    // renumbering.
                    CANChannelListView[i].FrameFormat = deviceUnit.FrameFormat;
                    CANChannelListView[i].EndianType = deviceUnit.EndianType;

                    // For EndianType 0 the start bit is raised by 24, so 0 becomes 24 and 32
                    // becomes 56. The base bit is reassigned just before on every call, so the
                    // offset never accumulates.
                    if (CANChannelListView[i].EndianType == 0) {
                        CANChannelListView[i].StartBit += 24;
                    }
                }
            }
        }

        /// <summary>
        /// 添加Fixed CAN信息
        /// </summary>
        private void AddFixedCANChannel() {
            // Nothing is inserted unless the unit holds at least fixedConfigCount fixed configs.
            // Entries 0 and 1 become the send and read-back rows, with No "-" and their own
            // tooltips.
            if (deviceUnit.FixedConfigList != null && deviceUnit.FixedConfigList.Count >= DeviceUnit.fixedConfigCount) {
                FunctionChannel send = new FunctionChannel(deviceUnit.FixedConfigList[0]);
                send.MessageID = deviceUnit.StartAddress;
                send.StartBit = 0;
                send.FrameFormat = deviceUnit.FrameFormat;
                send.EndianType = deviceUnit.EndianType;
                send.DispToolTip = "Send Command";
                send.No = "-";
                // Inserting at 0 and then at 1 pushes existing data rows down, so the fixed pair
                // sits at the top, where the FixedConfigCount index checks expect it.
                CANChannelListView.Insert(0, send);

                FunctionChannel receive = new FunctionChannel(deviceUnit.FixedConfigList[1]);
                receive.MessageID = deviceUnit.StartAddress + 1;
                receive.StartBit = 0;
                receive.FrameFormat = deviceUnit.FrameFormat;
                receive.EndianType = deviceUnit.EndianType;
                receive.DispToolTip = "Read Back Result";
                receive.No = "-";
                CANChannelListView.Insert(1, receive);
            }
        }

        /// <summary>
        /// 添加CAN通道
        /// </summary>
        /// <param name="functionIndex">如果为Element或Sigma则取值0~9，其余则取值10~14</param>
        /// <param name="channel"></param>
        /// <param name="sign"></param>
        private bool AddCANChannel(int functionIndex, ChannelBase channel, string sign, int? index) {
            bool result = false;
            // A row is created only for a group whose bit is set in both masks. For any other
            // group this returns false and the caller moves on.
            if (((deviceUnit.ButtonVisible >> functionIndex) & 0x0001) == 0x0001 && ((deviceUnit.ButtonSelected >> functionIndex) & 0x0001) == 0x0001) {
                string secondaryParameter = "";
                if (channel.ChannelType == ChannelTypes.Element) {
                    // The group name stored in SecondaryParameter follows the scheme that
                    // IsChannelSelected and IsCANChannelInvalid parse back: element bit 0 gives
                    // "1", Sigma A gives "SIGMA", Other gives null, and motor bit 11 gives "1".
                    int same = functionIndex + 1;
                    secondaryParameter = same.ToString();
                }
                else if (channel.ChannelType == ChannelTypes.Sigma) {
                    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                    byte[] byteArray = new byte[] { (byte)(functionIndex + 58) };
                    secondaryParameter = "SIGM" + asciiEncoding.GetString(byteArray);
                }
                else if (channel.ChannelType == ChannelTypes.Other) {
                    secondaryParameter = null;
                }
                else if (channel.ChannelType == ChannelTypes.Motor) {
                    int motorNum = functionIndex - 10;
                    secondaryParameter = motorNum.ToString();
                }

                // The duplicate check compares SecondaryParameter and the parameter key against
                // every existing row; ChannelType is not part of the comparison.
                bool listExists = CANChannelListView.ToList<FunctionChannel>().Exists(item => {
                    if (item.SecondaryParameter == secondaryParameter && item.Parameter == channel.Parameter) {
                        if (item.ParameterExEnable == channel.ParameterExEnable
                                && (item.ParameterExEnable ? item.ParameterEx == channel.ParameterEx : !channel.ParameterExEnable)) {
                            if (item.HarmonicEnable != channel.HarmonicEnable) {
                                return false;
                            }
                            else if (!item.HarmonicEnable) {
                                return true;
                            }
                            else {
                                return item.Harmonic == channel.Harmonic;
                            }
                        }
                    }
                    return false;
                });

                // Duplicates and restricted channels return false. The caller treats that as
                // nothing added and does not move the index on.
                if (!listExists && !CheckSpecialRestrictions(channel, functionIndex)) {
                    // The new row is built from a copy, so the function channel passed in keeps
                    // its own SecondaryParameter and names.
                    ChannelBase shellChannel = new ChannelBase(channel);
                    shellChannel.SecondaryParameter = secondaryParameter;
                    // SingleName is computed before DispParameterName is overwritten, because both
                    // calls read shellChannel.DispParameterName; in the other order the sign would
                    // be appended twice. For example, "λ" with sign "1" gives SingleName "PF1" and
                    // DispParameterName "λ1".
                    shellChannel.SingleName = GetSignleName(shellChannel, sign, true);
                    shellChannel.DispParameterName = GetSignleName(shellChannel, sign, false);
                    FunctionChannel parameter = new FunctionChannel(shellChannel);
                    // An index past the end of the list falls back to appending.
                    if (index != null && index <= CANChannelListView.Count) {
                        CANChannelListView.Insert((int)index, parameter);
                    }
                    else {
                        CANChannelListView.Add(parameter);
                    }
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// 检查特殊限制
        /// 暂时规定，WT1800E的C组Sigma不能选择Sigma_DP1、Sigma_DP2、Sigma_DP3、Sigma_DPS
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="functionIndex"></param>
        /// <returns></returns>
        private bool CheckSpecialRestrictions(ChannelBase channel, int functionIndex) {
            bool result = false;

            // Only device type WT1800E, combined with a Sigma channel and bit 9 (Sigma C, 0x0200),
            // is restricted. A result of true means the channel must not be added;
            // UpdateAllFunctionChannel uses the same test to keep such entries out of the catalog.
            if (deviceUnit.DeviceType == DeviceTypes.WT1800E && channel.ChannelType == ChannelTypes.Sigma && functionIndex == 9) {
                if (channel.Parameter == "DP1" || channel.Parameter == "DP2" || channel.Parameter == "DP3" || channel.Parameter == "DPS") {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// 获取单独显示名称（含副参数）
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="sign"></param>
        /// <returns></returns>
        private string GetSignleName(ChannelBase channel, string sign, bool isDBCFile = true) {
            // isDBCFile true replaces λ, △ and Σ with PF, Delta and Sigma. The sign is appended
            // either way, so "ΣP" with "_SA" gives "SigmaP_SA" for the DBC name and "ΣP_SA" for
            // display.
            string singleName = channel.DispParameterName;

            if(isDBCFile) {
                singleName = singleName.Replace("λ", "PF");
                singleName = singleName.Replace("△", "Delta");
                singleName = singleName.Replace("Σ", "Sigma");
            }

            return singleName + sign;
        }

        private bool IsChannelExists(ObservableCollection<FunctionChannel> channelList, ChannelBase channel) {
            bool result = false;
            // Unlike the duplicate check in AddCANChannel, this one also requires the same
            // ChannelType and the same SecondaryParameter. It is true when any row matches.
            List<FunctionChannel> singleChannelList = channelList.Where(item => {
                if (item.ChannelType == channel.ChannelType && item.Parameter == channel.Parameter && item.SecondaryParameter == channel.SecondaryParameter) {
                    if (item.ParameterExEnable == channel.ParameterExEnable
                        && (item.ParameterExEnable ? item.ParameterEx == channel.ParameterEx : !channel.ParameterExEnable)) {
                        if (item.HarmonicEnable != channel.HarmonicEnable) {
                            return false;
                        }
                        else if (!item.HarmonicEnable) {
                            return true;
                        }
                        else {
                            return item.Harmonic == channel.Harmonic;
                        }
                    }
                }
                return false;
            }).ToList();
            if (singleChannelList.Count > 0) {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// 元素、Sigma、其他、Motor是否被选择上
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        private bool IsChannelSelected(ChannelBase channel) {
            bool result = false;
            int buttonBit = -1;
            switch (channel.ChannelType) {
                case ChannelTypes.Element:
                    // Group names are parsed back into bit numbers: Element "3" gives bit 2,
                    // "SIGMB" gives sigmaStart + 1, and Motor "2" gives motorStart + 1. int.Parse
                    // throws if an Element or Motor channel carries a non-numeric name.
                    buttonBit = int.Parse(channel.SecondaryParameter) - 1;
                    break;
                case ChannelTypes.Sigma:
                    switch (channel.SecondaryParameter) {
                        case "SIGMA":
                            buttonBit = DeviceUnit.sigmaStart;
                            break;
                        case "SIGMB":
                            buttonBit = DeviceUnit.sigmaStart + 1;
                            break;
                        case "SIGMC":
                            buttonBit = DeviceUnit.sigmaStart + 2;
                            break;
                        default:
                            break;
                    }
                    break;
                case ChannelTypes.Other:
                    buttonBit = DeviceUnit.otherStart;
                    break;
                case ChannelTypes.Motor:
                    buttonBit = int.Parse(channel.SecondaryParameter) + DeviceUnit.motorStart - 1;
                    break;
                case ChannelTypes.None:
                    break;
                case ChannelTypes.Fixed:
                    break;
                default:
                    break;
            }

            // A channel counts as selected only when its group bit is set in both ButtonVisible
            // and ButtonSelected.
            if (((deviceUnit.ButtonVisible >> buttonBit) & 0x0001) == 0x0001 && ((deviceUnit.ButtonSelected >> buttonBit) & 0x0001) == 0x0001) {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 更新全部功能通道列表
        /// </summary>
        private void UpdateAllFunctionChannel() {
            // The catalog is rebuilt from the unit's config lists every time. Each entry is a
            // separate copy, so it can carry its own SecondaryParameter.
            allFunctionChannelList = new ObservableCollection<ChannelBase>();

            // Element
            if (deviceUnit.ElementConfigList != null) {
                List<ChannelBase> list = null;
                // Harmonic entries are kept only when HormonicIsUsed is set; otherwise only
                // configs with HarmonicEnable false are used.
                if (deviceUnit.HormonicIsUsed) {
                    list = deviceUnit.ElementConfigList;
                }
                else {
                    list = deviceUnit.ElementConfigList.FindAll(item => {
                        return item.HarmonicEnable == false;
                    });
                }

                // Element configs are repeated once per element, labelled "1" up to ElementNum.
                // For example, ElementNum 3 with 4 configs gives 12 entries.
                for (int i = 0; i < deviceUnit.ElementNum; i++) {
                    foreach (var item in list) {
                        ChannelBase channel = new ChannelBase(item);
                        channel.SecondaryParameter = (i + 1).ToString();
                        allFunctionChannelList.Add(channel);
                    }
                }
            }

            // Sigma
            if (deviceUnit.SigmaConfigList != null) {
                // There is one Sigma group per two elements, by integer division: ElementNum 6
                // gives groups A to C, and ElementNum 5 gives A and B.
                for (int i = 0; i < deviceUnit.ElementNum / 2; i++) {
                    foreach (var item in deviceUnit.SigmaConfigList) {
                        ChannelBase channel = new ChannelBase(item);
                        ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                        // i + 65 is "A" for i = 0, which is why i + sigmaStart below is that
                        // group's bit index.
                        byte[] byteArray = new byte[] { (byte)(i + 65) };
                        channel.SecondaryParameter = "SIGM" + asciiEncoding.GetString(byteArray);
                        if (!CheckSpecialRestrictions(channel, i + DeviceUnit.sigmaStart)) {
                            allFunctionChannelList.Add(channel);
                        }
                    }
                }
            }

            // Other
            if (deviceUnit.OtherConfigList != null) {
                // Other configs are added once each, with no group name, matching the null
                // SecondaryParameter that AddCANChannel gives Other rows.
                foreach (var item in deviceUnit.OtherConfigList) {
                    ChannelBase channel = new ChannelBase(item);
                    allFunctionChannelList.Add(channel);
                }
            }

            // Motor
            if (deviceUnit.MotorConfigList != null) {
                // Motor configs are repeated per element count and labelled "1" upward, the same
                // labels AddCANChannel gives motor rows.
                for (int i = 0; i < deviceUnit.ElementNum; i++) {
                    foreach (var item in deviceUnit.MotorConfigList) {
                        ChannelBase channel = new ChannelBase(item);
                        channel.SecondaryParameter = (i + 1).ToString();
                        allFunctionChannelList.Add(channel);
                    }
                }
            }
        }

        /// <summary>
        /// 添加指定类型的功能通道
        /// </summary>
        private void AddFunctionChannel(ChannelTypes channelType) {
            // When used channels are hidden, an entry is kept only if its exact group row is not
            // yet a CAN row and its group is enabled in both masks. Otherwise every entry of the
            // type is passed on.
            List<ChannelBase> sameTypeChannelList = allFunctionChannelList.Where(item => item.ChannelType == channelType).ToList();
            List<ChannelBase> channelList = new List<ChannelBase>();
            if (!DispUsedFunctionChannel) {
                for (int i = 0; i < sameTypeChannelList.Count; i++) {
                    if (!IsChannelExists(CANChannelListView, sameTypeChannelList[i])) {
                        if (IsChannelSelected(sameTypeChannelList[i])) {
                            channelList.Add(sameTypeChannelList[i]);
                        }
                    }
                }
            }
            else {
                channelList = sameTypeChannelList;
            }


            AddFunctionChannel(channelList);
        }


        private void AddFunctionChannel(List<ChannelBase> sameTypeChannelList) {
            // A catalog entry adds a row only if its key is in the filtered list and the view has
            // no row with that key yet. A parameter shared by several groups therefore appears
            // once, in catalog order.
            for (int i = 0; i < allFunctionChannelList.Count; i++) {
                if (sameTypeChannelList.Where(item => {
                    if (item.Parameter == allFunctionChannelList[i].Parameter) {
                        if (item.ParameterExEnable == allFunctionChannelList[i].ParameterExEnable
                            && (item.ParameterExEnable ? item.ParameterEx == allFunctionChannelList[i].ParameterEx : !allFunctionChannelList[i].ParameterExEnable)) {
                            if (item.HarmonicEnable != allFunctionChannelList[i].HarmonicEnable) {
                                return false;
                            }
                            else if (!item.HarmonicEnable) {
                                return true;
                            }
                            else {
                                return item.Harmonic == allFunctionChannelList[i].Harmonic;
                            }
                        }
                    }

                    return false;
                }).ToList().Count > 0
                && FunctionChannelListView.Where(item => {
                    if (item.Parameter == allFunctionChannelList[i].Parameter) {
                        if (item.ParameterExEnable == allFunctionChannelList[i].ParameterExEnable
                            && (item.ParameterExEnable ? item.ParameterEx == allFunctionChannelList[i].ParameterEx : !allFunctionChannelList[i].ParameterExEnable)) {
                            if (item.HarmonicEnable != allFunctionChannelList[i].HarmonicEnable) {
                                return false;
                            }
                            else if (!item.HarmonicEnable) {
                                return true;
                            }
                            else {
                                return item.Harmonic == allFunctionChannelList[i].Harmonic;
                            }
                        }
                    }

                    return false;
                }).ToList().Count == 0
                ) {
                    string secondaryParameter = "";
                    // All catalog entries sharing the key are gathered across groups and types.
                    // Those that are neither already a CAN row nor in a hidden or unselected group
                    // are listed by name, one per line, for example "Element1\nElement2\nSigmaA".
                    List<ChannelBase> singleChannelList = allFunctionChannelList.Where(item => {
                        if (item.Parameter == allFunctionChannelList[i].Parameter) {
                            if (item.ParameterExEnable == allFunctionChannelList[i].ParameterExEnable
                            && (item.ParameterExEnable ? item.ParameterEx == allFunctionChannelList[i].ParameterEx : !allFunctionChannelList[i].ParameterExEnable)) {
                                if (item.HarmonicEnable != allFunctionChannelList[i].HarmonicEnable) {
                                    return false;
                                }
                                else if (!item.HarmonicEnable) {
                                    return true;
                                }
                                else {
                                    return item.Harmonic == allFunctionChannelList[i].Harmonic;
                                }
                            }
                        }

                        return false;
                    }).ToList();

                    foreach (var channel in singleChannelList) {
                        if (!IsChannelExists(CANChannelListView, channel) && !IsCANChannelInvalid(channel)) {
                            switch (channel.ChannelType) {
                                case ChannelTypes.Element:
                                    secondaryParameter = secondaryParameter + channel.ChannelType + channel.SecondaryParameter + "\n";
                                    break;
                                case ChannelTypes.Sigma:
                                    // Substring(4, 1) takes the letter after "SIGM", so "SIGMB" is
                                    // listed as "SigmaB".
                                    secondaryParameter = secondaryParameter + channel.ChannelType + channel.SecondaryParameter.Substring(4, 1) + "\n";
                                    break;
                                case ChannelTypes.Other:
                                    secondaryParameter = secondaryParameter + channel.ChannelType + "\n";
                                    break;
                                case ChannelTypes.Motor:
                                    secondaryParameter = secondaryParameter + channel.ChannelType + channel.SecondaryParameter + "\n";
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // With no assignable group left the text becomes "None"; otherwise the
                    // trailing newline is cut off.
                    if (secondaryParameter == "") {
                        secondaryParameter = "None";
                    }
                    else {
                        secondaryParameter = secondaryParameter.Substring(0, secondaryParameter.Length - 1);
                    }

                    // The row is built from the first catalog entry with this key, together with
                    // the group text just assembled.
                    FunctionChannel parameter = new FunctionChannel(allFunctionChannelList[i], secondaryParameter);
                    FunctionChannelListView.Add(parameter);
                }
            }
        }

        /// <summary>
        /// CAN通道是否无效
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="checkSelected">检测是否被选中</param>
        /// <returns></returns>
        private bool IsCANChannelInvalid(ChannelBase channel, bool checkSelected = true) {
            bool result = false;
            int buttonBit = -1;
            // Fixed and None entries keep buttonBit at -1 and are never reported invalid, so fixed
            // rows survive every check.
            if (channel.ChannelType == ChannelTypes.Element) {
                // Group names map to bits in the same way as in IsChannelSelected.
                buttonBit = int.Parse(channel.SecondaryParameter) - 1;
            }
            else if (channel.ChannelType == ChannelTypes.Sigma) {
                if (channel.SecondaryParameter == "SIGMA") {
                    buttonBit = DeviceUnit.sigmaStart;
                }
                else if (channel.SecondaryParameter == "SIGMB") {
                    buttonBit = DeviceUnit.sigmaStart + 1;
                }
                else if (channel.SecondaryParameter == "SIGMC") {
                    buttonBit = DeviceUnit.sigmaStart + 2;
                }
            }
            else if (channel.ChannelType == ChannelTypes.Other) {
                buttonBit = DeviceUnit.otherStart;
            }
            else if (channel.ChannelType == ChannelTypes.Motor) {
                buttonBit = int.Parse(channel.SecondaryParameter) + DeviceUnit.motorStart - 1;
            }

            // A channel is invalid when its group bit is hidden or, with checkSelected,
            // unselected. UpdateCANChannelParameter passes false, so deselecting a group keeps its
            // rows, while the function list builder uses the default of true.
            if (buttonBit != -1 && ((deviceUnit.ButtonVisible >> buttonBit) & 0x0001) == 0x0000) {
                result = true;
            }
            if (buttonBit != -1 && checkSelected && ((deviceUnit.ButtonSelected >> buttonBit) & 0x0001) == 0x0000) {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 检查是否可以添加
        /// </summary>
        /// <returns></returns>
        private ErrorCode CheckCanAdded() {
            ErrorCode err = ErrorCode.None;
            if (CANChannelListView != null) {
                int maxCount;
                // DeviceUnit supplies a limit code and a count. The two fixed rows are added to
                // the count because they are not data rows.
                CANLimitCode code = DeviceUnit.CheckCANChannelLimitCount(deviceUnit, out maxCount);
                if (AddFixedChannel) {
                    maxCount = maxCount + 2;
                }

                // A non-None code with the list at or over its count gives an error by kind:
                // Standard means the configured limit, and any other code means transmission
                // capacity. Otherwise the absolute cap applies: 255 rows for WT3000E and 300 for
                // other types, plus the fixed rows.
                if (code != CANLimitCode.None && CANChannelListView.Count >= maxCount) {
                    if (code == CANLimitCode.Standard) {
                        err = ErrorCode.CAN通道数量大于设定值;
                    }
                    else {
                        err = ErrorCode.CAN通道数量大于传送能力;
                    }
                }
                else {
                    if (deviceUnit.DeviceType == DeviceTypes.WT3000E) {
                        maxCount = 255;
                    }
                    else {
                        maxCount = 300;
                    }

                    if (AddFixedChannel) {
                        maxCount = maxCount + 2;
                    }

                    if (CANChannelListView.Count >= maxCount) {
                        err = ErrorCode.达到单元可使用的最大CAN通道数量;
                    }
                }
            }

            return err;
        }
        #endregion

        /// <summary>
        /// 获取CAN通道的上限数量
        /// </summary>
        /// <returns></returns>
        private int GetCANChannelMaxCount() {
            // Without a unit there is no limit. Otherwise the limit is (BaudeRate / 100000) ×
            // (ScanInterval / 50) × 50; for example, 500000 and 100 give 5 × 2 × 50 = 500.
            int maxCount = Int32.MaxValue;
            if (deviceUnit != null) {
                maxCount = (int)(((deviceUnit.BaudeRate / 100000) * ((double)deviceUnit.ScanInterval / 50)) * 50);
                if (AddFixedChannel) {
                    // With fixed rows on, an odd limit is rounded down to the even number below
                    // it, so 525 becomes 524.
                    maxCount = maxCount - (maxCount % 2);
                }
            }

            return maxCount;
        }

        /// <summary>
        /// 删除无效CAN通道
        /// </summary>
        private void DelInvalidCANChannel() {
            int ignore;
            // The limit from CheckCANChannelLimitCount is used only when CheckDeletCANChannel,
            // called with true, reports true. The list is then cut to that many data rows plus the
            // fixed pair.
            DeviceUnit.CheckCANChannelLimitCount(deviceUnit, out ignore);
            if (DeviceUnit.CheckDeletCANChannel(deviceUnit, ignore, true)) {
                if (AddFixedChannel) {
                    ignore = ignore + 2;
                }

                while (CANChannelListView.Count > ignore) {
                    // Removing at the same index repeatedly drops every row past the limit.
                    CANChannelListView.RemoveAt(ignore);
                }
            }
        }

        /// <summary>
        /// 更新是否添加Fixed CAN信息
        /// </summary>
        private void UpdateCANFixedChannel() {
            if (CANChannelListView != null) {
                bool eventFinish = true;
                // Only enabling fixed rows can raise a warning; disabling goes straight to
                // removing them.
                if (AddFixedChannel) {
                    int ignore;
                    WarningCode war = WarningCode.添加固定CAN通道后不能分配;
                    CANLimitCode code = DeviceUnit.CheckCANChannelLimitCount(deviceUnit, out ignore);
                    // A limit code leads to a warning only when CheckDeletCANChannel, called with
                    // false, reports true. Otherwise the code is reset to None and the fixed rows
                    // are added without asking.
                    bool ret = DeviceUnit.CheckDeletCANChannel(deviceUnit, ignore, false);
                    if (code == CANLimitCode.Standard) {
                        if (ret) {
                            war = WarningCode.添加固定CAN通道后数量就会超过规定值2;
                        }
                        else {
                            code = CANLimitCode.None;
                        }
                    }
                    else if (code == CANLimitCode.Transmission) {
                        if (ret) {
                            war = WarningCode.添加固定CAN通道后数量就会超过发送能力;
                        }
                        else {
                            code = CANLimitCode.None;
                        }
                    }

                    if (code != CANLimitCode.None && AddFixedChannel) {
                        // The limit is passed to the warning text. A false answer from the dialog
                        // cancels the change.
                        if (!MessageDialog.ShowWarning(Application.Current.MainWindow, war, ignore)) {
                            eventFinish = false;
                        }
                    }
                }

                if (eventFinish) {
                    if (AddFixedChannel) {
                        AddFixedCANChannel();
                    }
                    else {
                        // Fixed rows are found by ChannelType. FindAll returns an empty list when
                        // there are none, so the loop then does nothing.
                        List<FunctionChannel> channels = CANChannelListView.ToList().FindAll(item => {
                            return item.ChannelType == ChannelTypes.Fixed;
                        });

                        if (channels != null) {
                            for (int i = 0; i < channels.Count; i++) {
                                CANChannelListView.Remove(channels[i]);
                            }
                        }
                    }

                    // Renumbering moves the data rows' IDs to account for the fixed pair being
                    // added or removed.
                    UpdateCANChannelParameter();
                }
                else {
                    // Flipping the flag re-enters the setter, so UpdateCANFixedChannel runs again
                    // with fixed rows off: it removes fixed rows (none were added) and renumbers.
                    // This notification then lets the checkbox show the restored value.
                    AddFixedChannel = !AddFixedChannel;
                    OnPropertyChanged("AddFixedChannel");
                }
            }
        }

        #region Drag Drop

        void IDropTarget.DragOver(IDropInfo dropInfo) {
            object dragInfoData = null;
            // A multi-item drag arrives as a List<object>, and only its first item is used to
            // check that something is being dragged.
            if (dropInfo.Data is List<object>) {
                dragInfoData = ((List<object>)dropInfo.Data).Count > 0 ? ((List<object>)dropInfo.Data)[0] : null;
            }
            else {
                dragInfoData = dropInfo.Data;
            }

            DataGrid dragInfoSource = dropInfo.DragInfo.VisualSource as DataGrid;
            DataGrid targetSource = dropInfo.VisualTarget as DataGrid;

            if (dragInfoData != null && dragInfoSource != null && targetSource != null) {
                // Both grids are identified by Name, and a drag within the function grid is never
                // accepted.
                if (dragInfoSource.Name != "dgFunctionChannelList" || targetSource.Name != "dgFunctionChannelList") {
                    List<ChannelBase> channels = new List<ChannelBase>();
                    if (dropInfo.Data is ChannelBase) {
                        ChannelBase draggedChannel = dropInfo.Data as ChannelBase;
                        channels.Add(draggedChannel);
                    }
                    else {
                        List<object> draggedItems = dropInfo.Data as List<object>;
                        foreach (var item in draggedItems) {
                            ChannelBase channel = item as ChannelBase;
                            channels.Add(channel);
                        }
                    }

                    // From the CAN grid, a selection that contains a fixed row is refused. Within
                    // the CAN grid, only insert positions at or below the fixed rows are accepted;
                    // dropping on the function grid is accepted as a removal.
                    if (dragInfoSource.Name == "dgCANChannelList") {
                        if (!channels.Exists(item => {
                            return item.ChannelType == ChannelTypes.Fixed;
                        })) {
                            if (targetSource.Name == "dgCANChannelList") {
                                if (dropInfo.UnfilteredInsertIndex >= FixedConfigCount) {
                                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                                    dropInfo.Effects = DragDropEffects.Move;
                                }
                            }
                            else {
                                dropInfo.Effects = DragDropEffects.Move;
                            }
                        }
                    }
                    else {
                        // From the function grid into the CAN grid, positions above the fixed rows
                        // are refused, and so is a selection in which every item is a
                        // FunctionChannel with DispToolTip "None".
                        if (dropInfo.UnfilteredInsertIndex >= FixedConfigCount) {
                            List<FunctionChannel> dispChannels = new List<FunctionChannel>();
                            foreach (var channel in channels) {
                                FunctionChannel dispChannel = channel as FunctionChannel;
                                if (dispChannel != null) {
                                    dispChannels.Add(dispChannel);
                                }
                            }
                            var anyIsSel = dispChannels.FindAll(item => {
                                return item.DispToolTip == "None";
                            });

                            if (anyIsSel.Count < channels.Count) {
                                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                                dropInfo.Effects = DragDropEffects.Move;
                            }
                        }
                    }
                }
            }
        }

        void IDropTarget.Drop(IDropInfo dropInfo) {
            object dragInfoData = null;
            if (dropInfo.Data is List<object>) {
                dragInfoData = ((List<object>)dropInfo.Data).Count > 0 ? ((List<object>)dropInfo.Data)[0] : null;
            }
            else {
                dragInfoData = dropInfo.Data;
            }

            DataGrid dragInfoSource = dropInfo.DragInfo.VisualSource as DataGrid;
            DataGrid targetSource = dropInfo.VisualTarget as DataGrid;

            if (dragInfoData != null && dragInfoSource != null && targetSource != null) {
                // Each pair of source and target grids has its own handler. A drop from the
                // function grid onto itself matches none of them and does nothing.
                if (dragInfoData is ChannelBase && dragInfoSource.Name == "dgFunctionChannelList" && targetSource.Name == "dgCANChannelList") {
                    DropFromFunctionToChannel(dropInfo);
                }

                if (dragInfoData is ChannelBase && dragInfoSource.Name == "dgCANChannelList" && targetSource.Name == "dgCANChannelList") {
                    DropFromChannelToChannel(dropInfo);
                }

                if (dragInfoData is ChannelBase && dragInfoSource.Name == "dgCANChannelList" && targetSource.Name == "dgFunctionChannelList") {
                    DropFromChannelToFunction(dropInfo);
                }
            }
        }

        private void DropFromFunctionToChannel(IDropInfo dropInfo) {
            List<object> emptyData = new List<object>();
            ObservableCollection<ChannelBase> channelList = new ObservableCollection<ChannelBase>();
            if (dropInfo.Data is ChannelBase) {
                ChannelBase draggedChannel = dropInfo.Data as ChannelBase;
                channelList.Add(draggedChannel);
            }
            else {
                var draggedItems = dropInfo.Data as List<object>;
                foreach (var item in draggedItems) {
                    ChannelBase channel = item as ChannelBase;
                    channelList.Add(channel);
                }
            }

            // The rows are inserted by AddCANChannel at the drop position. The dragged data is
            // then swapped for an empty list, so DefaultDropHandlerM.Drop receives no items.
            AddCANChannel(channelList, dropInfo.UnfilteredInsertIndex);
            (dropInfo as DropInfo).Data = emptyData;
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandlerM.Drop(dropInfo);
            // Rows are renumbered and the function view rebuilt, so the new rows get their IDs and
            // bits and each parameter's remaining-group text is updated.
            UpdateCANChannelParameter();
            UpdateFunctionViewChannel();
        }


        private void DropFromChannelToChannel(IDropInfo dropInfo) {
            // The reorder is done by DefaultDropHandlerM.Drop, and positions above the fixed rows
            // are ignored. Renumbering afterwards gives each row the message ID and bit for its
            // new place.
            if (dropInfo.UnfilteredInsertIndex >= FixedConfigCount) {
                GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandlerM.Drop(dropInfo);
                UpdateCANChannelParameter();
            }
        }

        private void DropFromChannelToFunction(IDropInfo dropInfo) {
            ObservableCollection<FunctionChannel> channelList = new ObservableCollection<FunctionChannel>();
            if (dropInfo.Data is FunctionChannel) {
                FunctionChannel functionChannel = dropInfo.Data as FunctionChannel;
                // Fixed rows are filtered out, so dragging them to the function grid never removes
                // them.
                if (functionChannel.ChannelType != ChannelTypes.Fixed) {
                    channelList.Add(functionChannel);
                }
            }
            else {
                var functionChannelList = dropInfo.Data as List<object>;
                foreach (var item in functionChannelList) {
                    FunctionChannel channel = item as FunctionChannel;
                    if (channel.ChannelType != ChannelTypes.Fixed) {
                        channelList.Add(channel);
                    }
                }
            }
            // The rows are removed, the rest renumbered, and the function list rebuilt, so the
            // removed entries become assignable again.
            DelCANChannel(channelList);
            UpdateCANChannelParameter();
            UpdateFunctionViewChannel();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        //构建属性通知
        public void OnPropertyChanged(string name) {
            // With no subscribers PropertyChanged is null, so the event is raised only when a
            // handler is attached.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

    }
}
