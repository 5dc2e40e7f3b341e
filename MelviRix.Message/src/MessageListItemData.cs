/*
 * Wraps one InstantMessage for a list row, mapping its type to an icon path and its code to a text
 * colour. It also formats the time and appends the numeric code to the text. Every property is
 * computed on each read from the stored copy, which never changes after construction.
 */
using System;
using System.Windows.Media;

namespace MelviRix.Message
{
    public class MessageListItemData
    {
        private InstantMessage message;

        public string MessageImage
        {
            get
            {
                // Types not listed below get an empty path, so no icon is shown.
                string source = "";

                if (message.Type == InstantMessageType.Task)
                {
                    source = "Images/computer_16.png";
                }

                else if (message.Type == InstantMessageType.Test)
                {
                    source = "Images/test_16_100.png";
                }
                else if (message.Type == InstantMessageType.Bench)
                {
                    source = "Images/table_16.png";
                }
                else if (message.Type == InstantMessageType.Device)
                {
                    source = "Images/device_16.png";
                }
                else if (message.Type == InstantMessageType.Project)
                {
                    source = "Images/project_16.png";
                }
                else if (message.Type == InstantMessageType.Folder)
                {
                    source = "Images/folder_16.png";
                }

                return source;
            }
        }

        public Brush MessageBrush
        {
            get
            {
                Brush brush = null;

                // These codes are drawn in red.
                if (message.Code == InstantMessageCode.IMTrailTimeup ||
                    message.Code == InstantMessageCode.IMDiskNotEnough ||
                    message.Code == InstantMessageCode.IMTestAlarmOn ||
                    message.Code == InstantMessageCode.IMTempUpMeetCondition ||
                    message.Code == InstantMessageCode.IMDeviceCommError)
                {
                    brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                }
                else if (message.Code == InstantMessageCode.IMTestAlarmOff ||
                         message.Code == InstantMessageCode.IMDeviceCommRecovery)
                {
                    // These codes are drawn in green.
                    brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 0));
                }
                else
                {
                    // Every other code is drawn in grey.
                    brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(164, 164, 164));
                }
                return brush;
            }
        }

        public string MessageTime
        {
            get
            {
                // Month/day and 24-hour time, without the year.
                return message.Time.ToString("MM/dd HH:mm:ss");
            }
        }

        public string MessageContent
        {
            get
            {
                // Pads the code to three digits: code 7 gives "(007)", and codes above 999 print
                // in full.
                return message.Message + String.Format("({0:000})", (int)message.Code);
            }
        }

        public MessageListItemData(InstantMessage message)
        {
            this.message = message;
        }

    }
}
