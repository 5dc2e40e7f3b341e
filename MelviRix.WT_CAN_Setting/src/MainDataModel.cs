/*
 * Supplies the status bar's bound text and visibility values, all computed on read from the
 * current DeviceUnit. UpdateStatusBar swaps in a new device unit and raises a change notification
 * for every computed property so that bindings re-read them. deviceUnit stays null until the first
 * UpdateStatusBar call, so reading any device-based property before then throws
 * NullReferenceException.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MelviRix.WT_CAN_Setting;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// 主数据模块
    /// </summary>
    internal class MainDataModel : INotifyPropertyChanged
    {
        private DeviceUnit deviceUnit;

        /// <summary>
        /// 界面参考设置
        /// </summary>
        public ViewSetting viewSetting
        {
            get;
            set;
        }

        /// <summary>
        /// 设备名
        /// </summary>
        public String DeviceName
        {
            get
            {
                String ret = "";
                // Builds the model name from the device type and element count. WT5000 with 4
                // elements gives WT5000-4, WT1800E with 6 gives WT1806E, and WT3000E with 4 gives
                // WT3000-4. Other types give an empty string.
                if (deviceUnit.DeviceType == DeviceTypes.WT5000)
                {
                    ret = "WT5000-" + deviceUnit.ElementNum;
                }
                else if (deviceUnit.DeviceType == DeviceTypes.WT1800E)
                {
                    ret = "WT180" + deviceUnit.ElementNum + "E";
                }
                else if (deviceUnit.DeviceType == DeviceTypes.WT3000E)
                {
                    ret = "WT3000-" + deviceUnit.ElementNum;
                }
                return ret;
            }
        }

        public Visibility Motor1Visible
        {
            get
            {
                // Collapsed when motor 1 is unused or when MotorVisible already shows it. This
                // makes it Visible only for a used motor 1 on a device type other than WT1800E and
                // WT3000E.
                if (!deviceUnit.Motor1IsUsed || (MotorVisible == Visibility.Visible))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility Motor2Visible
        {
            get
            {
                // Depends only on the usage flag, with no device-type check.
                if (!deviceUnit.Motor2IsUsed)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility HormonicVisible
        {
            get
            {
                Visibility visibility = Visibility.Collapsed;
                // Visible only when the device type supports harmonics and harmonics are in use.
                if (CheckHormonicEnable() && deviceUnit.HormonicIsUsed)
                {
                    visibility = Visibility.Visible;
                }
                return visibility;
            }
        }

        public Visibility MotorVisible
        {
            get
            {
                Visibility visibility = Visibility.Collapsed;
                if (CheckMotorEnable() && deviceUnit.Motor1IsUsed)
                {
                    visibility = Visibility.Visible;
                }
                return visibility;
            }
        }

        public String Motor1
        {
            get
            {
                int motorIndex = 0;
                // Motor1Num is 1-based. Zero or a negative value maps to the first entry, 2 maps
                // to index 1, and a number past the end of motorItems throws.
                if (deviceUnit.Motor1Num > 0)
                {
                    motorIndex = deviceUnit.Motor1Num - 1;
                }
                return ProjectSettingPanel.motorItems[motorIndex];
            }
        }

        public String Motor2
        {
            get
            {
                int motorIndex = 0;
                // Uses the same 1-based mapping as Motor1, based on Motor2Num.
                if (deviceUnit.Motor2Num > 0)
                {
                    motorIndex = deviceUnit.Motor2Num - 1;
                }
                return ProjectSettingPanel.motorItems[motorIndex];
            }
        }

        public String DeviceIP
        {
            get { return deviceUnit.DeviceIP; }
        }

        public String ScanInterval
        {
            // The interval is shown with an ms suffix, so 100 becomes 100 ms.
            get { return deviceUnit.ScanInterval + " ms"; }
        }

        public String BaudeRate
        {
            get
            {
                String ret = "";
                // Converts bits per second to the largest unit whose integer part is at least 1.
                // For example, 500000 gives 500kbps, 1000000 gives 1Mbps and 125000 gives 125kbps,
                // while a rate below 1000 gives an empty string. Values are rounded to one
                // decimal, so 1250000 gives 1.2Mbps.
                var dividend = deviceUnit.BaudeRate / 1000.0;
                if ((int)(dividend) > 0)
                {
                    var dividendResult = dividend / 1000.0;
                    if ((int)(dividendResult) > 0)
                    {
                        ret = Math.Round(dividendResult, 1) + "Mbps";
                    }
                    else
                    {
                        ret = Math.Round(dividend, 1) + "kbps";
                    }
                }
                return ret;
            }
        }

        public Visibility CANChannelLimitVisible
        {
            get
            {
                Visibility ret = Visibility.Collapsed;
                int count;
                // Both limit properties call the same check. The count is shown only when the
                // result is not None.
                if (DeviceUnit.CheckCANChannelLimitCount(deviceUnit, out count) != CANLimitCode.None)
                {
                    ret = Visibility.Visible;
                }

                return ret;
            }
        }

        public String CANChannelLimit
        {
            get
            {
                String ret = "";
                int count;
                if (DeviceUnit.CheckCANChannelLimitCount(deviceUnit, out count) != CANLimitCode.None)
                {
                    ret = count.ToString();
                }
                return ret;
            }
        }


        public void UpdateStatusBar(DeviceUnit deviceUnit)
        {
            // A null argument is replaced by a default DeviceUnit, so the getters never see null
            // after the first call.
            if (deviceUnit == null)
            {
                deviceUnit = new DeviceUnit();
            }
            this.deviceUnit = deviceUnit;
            // Every computed property is listed here because none raises its own notification. A
            // new property must be added to this list, or its binding will not refresh.
            this.OnPropertyChanged("DeviceName");
            this.OnPropertyChanged("Motor1Visible");
            this.OnPropertyChanged("Motor2Visible");
            this.OnPropertyChanged("HormonicVisible");
            this.OnPropertyChanged("MotorVisible");
            this.OnPropertyChanged("Motor1");
            this.OnPropertyChanged("Motor2");
            this.OnPropertyChanged("DeviceIP");
            this.OnPropertyChanged("ScanInterval");
            this.OnPropertyChanged("BaudeRate");
            this.OnPropertyChanged("CANChannelLimitVisible");
            this.OnPropertyChanged("CANChannelLimit");
        }

        /// <summary>
        /// 检查设备是否支持谐波
        /// </summary>
        /// <returns></returns>
        private Boolean CheckHormonicEnable()
        {
            // Harmonic support and motor support share the same device set, WT1800E and WT3000E.
            return deviceUnit.DeviceType == DeviceTypes.WT1800E || deviceUnit.DeviceType == DeviceTypes.WT3000E;
        }

        /// <summary>
        /// 检查设备是否支持电机
        /// </summary>
        /// <returns></returns>
        private Boolean CheckMotorEnable()
        {
            return deviceUnit.DeviceType == DeviceTypes.WT1800E || deviceUnit.DeviceType == DeviceTypes.WT3000E;
        }

        // IPropertyChanged 实现
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(String name)
        {
            // With no subscribers, the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
