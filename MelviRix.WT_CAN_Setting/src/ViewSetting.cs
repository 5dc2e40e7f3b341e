/*
 * Settings stored for the views. Clone makes a deep copy by writing the object to JSON with
 * DataContractJsonSerializer and reading it back, so only [DataMember] members carry over.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;


namespace MelviRix.WT_CAN_Setting
{
    [DataContract]
    public class ViewSetting
    {
        [DataMember]
        public AppearanceSetting UISetting { get; set; }

        public ViewSetting Clone()
        {
            ViewSetting newSetting = null;
            string jsonString = "";

            DataContractJsonSerializer dcjs = new DataContractJsonSerializer(typeof(ViewSetting));

            using (MemoryStream ms = new MemoryStream())
            {
                dcjs.WriteObject(ms, this);
                // The serializer writes UTF-8 to the stream, so the same encoding turns the bytes
                // into a string and back.
                jsonString = Encoding.UTF8.GetString(ms.ToArray());
            }

            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                newSetting = (ViewSetting)dcjs.ReadObject(ms);
            }

            return newSetting;
        }
    }
}
