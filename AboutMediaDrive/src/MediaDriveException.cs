using System;
using System.Runtime.Serialization;

namespace AboutMediaDrive
{
    /// <summary>
    /// メディアドライブ名刺読込みに関する例外
    /// </summary>
    [Serializable]
    public class MediaDriveException : Exception
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MediaDriveException()
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        public MediaDriveException(string message)
                    : base(message)
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public MediaDriveException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected MediaDriveException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context)
        {
        }
    }
}
