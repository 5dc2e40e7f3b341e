/*
 * Checks InstantMessage allocation and its list-item form, and the text lookups of ResourceHelper.
 * Each test sets a fixed UI culture and restores the previous one in a finally block.
 */
using System.Globalization;
using MelviRix.Message;
using Xunit;

namespace MelviRix.Tests
{
    public class MessageTests
    {
        [Fact]
        public void InstantMessagesAreNumberedFormattedAndTypedByTheirCode()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                InstantMessage first = InstantMessage.Alloc(InstantMessageCode.IMDeviceCommError, "WT5000");
                // Alloc numbers messages from a shared counter, so the second is one above the
                // first. The overload without an object ID gives -1, while the one given 7 keeps
                // it.
                InstantMessage second = InstantMessage.Alloc(7, InstantMessageCode.IMTrailTimeup);

                Assert.Equal(first.MessageNo + 1, second.MessageNo);
                Assert.Equal("Device communication error: WT5000", first.Message);
                // The message type follows the code: a device communication error is a Device
                // message and the trial timeout is a Task message.
                Assert.Equal(InstantMessageType.Device, first.Type);
                Assert.Equal(-1, first.ObjectID);
                Assert.Equal(InstantMessageType.Task, second.Type);
                Assert.Equal(7, second.ObjectID);

                MessageListItemData item = new MessageListItemData(first);
                Assert.Equal("Images/device_16.png", item.MessageImage);
                // The list item appends the message code in parentheses, written with three
                // digits, as 301 and 001 show.
                Assert.Equal("Device communication error: WT5000(301)", item.MessageContent);
                Assert.Equal("The trial period is over.(001)", new MessageListItemData(second).MessageContent);
                // The disk-space code maps to the folder image rather than the device image.
                Assert.Equal("Images/folder_16.png", new MessageListItemData(InstantMessage.Alloc(InstantMessageCode.IMDiskNotEnough, "C:")).MessageImage);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void TextsComeInTheNeutralChineseAndInEnglish()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
                // Under zh-CN the Chinese texts are returned, both for a string key and for an
                // error code value.
                Assert.Equal("错误", ResourceHelper.Helper.GetString("IDS_Error"));
                Assert.Equal("DBC文件写入失败。", ResourceHelper.Helper.GetString(ErrorCode.ID3011_DBCWriteFail));

                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("Warning", ResourceHelper.Helper.GetString("IDS_Warning"));
                Assert.Equal("Writing the DBC file failed.", ResourceHelper.Helper.GetString(ErrorCode.ID3011_DBCWriteFail));
                Assert.Equal("The setting has been changed.", ResourceHelper.Helper.GetString(MessageCode.MS_ConfigChanged));
                // Only the {0} format item is checked, so the test does not depend on the rest of
                // this warning's wording.
                Assert.Contains("{0}", ResourceHelper.Helper.GetString(WarningCode.添加固定CAN通道后数量就会超过发送能力));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }
    }
}
