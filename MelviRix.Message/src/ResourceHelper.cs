/*
 * Reads texts from this assembly's "MelviRix.Message.Resource" resources through one shared
 * ResourceHelper. Each code overload builds a resource name from a letter prefix and the enum's
 * numeric value, then looks it up through GetString(string). The internal Resource class fetches
 * the button captions again on every property read, so the UI culture current at that moment picks
 * the language.
 */
using System.Resources;

namespace MelviRix.Message
{
    /// <summary>
    /// Texts of this part's resources in the current UI culture. A code's text is named by its
    /// prefix and number, such as "E3011".
    /// </summary>
    public class ResourceHelper
    {
        public static readonly ResourceHelper Helper = new ResourceHelper();

        private readonly ResourceManager resourceManager = new ResourceManager("MelviRix.Message.Resource", typeof(ResourceHelper).Assembly);

        public string GetString(string name)
        {
            return resourceManager.GetString(name);
        }

        public string GetString(ErrorCode code)
        {
            // ErrorCode.ID3011_DBCWriteFail gives "E3011". ResourceManager gives null for a name
            // that has no text in the resources.
            return GetString("E" + (int)code);
        }

        public string GetString(WarningCode code)
        {
            return GetString("W" + (int)code);
        }

        public string GetString(MessageCode code)
        {
            return GetString("M" + (int)code);
        }

        public string GetString(InstantMessageCode code)
        {
            // InstantMessageCode.IMDeviceCommError gives "IM301".
            return GetString("IM" + (int)code);
        }
    }

    internal static class Resource
    {
        public static string IDS_Close { get { return ResourceHelper.Helper.GetString("IDS_Close"); } }
        public static string IDS_OK { get { return ResourceHelper.Helper.GetString("IDS_OK"); } }
        public static string IDS_Cancel { get { return ResourceHelper.Helper.GetString("IDS_Cancel"); } }
    }
}
