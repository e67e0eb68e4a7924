/*
 * Holds a read-only set of summary values for one message. All of them are set once by the
 * internal constructor and exposed through internal getters, so only code in this assembly can
 * build or read it.
 */
using System;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    internal class MessageStats
    {
        #region Fields
        private UInt64 m64NIDraw;
        private String mstrDisplayTo;
        private String mstrMessageClass;
        private DateTime mdatMessageDeliveryTime;
        private Int32 mintMessageSize;
        private String mstrSenderName;
        private String mstrSubject;
        #endregion

        #region Methods

        internal MessageStats(UInt64 u64NIDraw, String strDisplayTo, String strMessageClass, 
                                DateTime datMessageDeliveryTime, Int32 intMessageSize,
                                String strSenderName, String strSubject)
        {
            m64NIDraw = u64NIDraw;
            mstrDisplayTo = strDisplayTo;
            mstrMessageClass = strMessageClass;
            mdatMessageDeliveryTime = datMessageDeliveryTime;
            mintMessageSize = intMessageSize;
            mstrSenderName = strSenderName;
            mstrSubject = strSubject;
        }


        internal UInt64 NIDraw { get { return m64NIDraw; } }
        /// <summary>
        /// The node type is the low five bits of the raw ID; for example, 0x204 &amp; 0x1f gives
        /// 0x04, NORMAL_MESSAGE. The raw ID itself is returned unshifted by NIDraw.
        /// </summary>
        internal NIDTypes NIDType { get { return (NIDTypes)(Byte)(m64NIDraw & 0x1f); } }
        internal String DisplayTo { get { return mstrDisplayTo; } }
        internal String MessageClass { get { return mstrMessageClass; } }
        internal DateTime MessageDeliveryTime { get { return mdatMessageDeliveryTime; } }
        internal Int32 MessageSize { get { return mintMessageSize; } }
        internal String Sender { get { return mstrSenderName; } }
        internal String Subject { get { return mstrSubject; } }
        #endregion
    }
}
