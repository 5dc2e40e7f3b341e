/*
 * Builds numbered, timestamped notification records whose text is a resource string for the code,
 * formatted with the given arguments. Both Alloc overloads take their number from one static
 * counter, so numbers rise in allocation order. The category is not stored; it is derived from the
 * code on each read.
 */
using System;
using System.Text;

namespace MelviRix.Message
{
    public struct InstantMessage
    {
        /// <summary>
        /// Shared by both Alloc overloads; the post-increment means the first message gets 0.
        /// </summary>
        static long messageNo = 0;

        public long MessageNo { get; set; }
        public string Message { get; set; }
        public InstantMessageCode Code { get; set; }
        public InstantMessageType Type 
        {  
            // Integer division groups codes in hundreds: a code valued 312 yields type 3, the same
            // as 300 or 399.
            get { return (InstantMessageType)( (int)Code / 100 ); } 
        }
        public DateTime Time { get; set; }
        public long ObjectID { get; set; }

        public static InstantMessage Alloc(InstantMessageCode code, params object[] args)
        {
            InstantMessage message = new InstantMessage();
            message.MessageNo = messageNo++;
            message.Message = string.Format(ResourceHelper.Helper.GetString(code), args);
            message.Code = code;
            message.Time = DateTime.Now;
            // -1 marks a message tied to no object; the other overload takes the id from the
            // caller.
            message.ObjectID = -1;

            return message;
        }

        public static InstantMessage Alloc(long objectID, InstantMessageCode code, params object[] args)
        {
            InstantMessage message = new InstantMessage();
            message.MessageNo = messageNo++;
            message.Message = string.Format(ResourceHelper.Helper.GetString(code), args);
            message.Code = code;
            message.Time = DateTime.Now;
            message.ObjectID = objectID;

            return message;
        }
    }

}
