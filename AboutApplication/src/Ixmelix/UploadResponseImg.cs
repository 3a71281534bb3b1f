/*
 * Holds three image identifier strings with public get and set: one unnamed by side, one for the
 * front and one for the back.
 */
namespace AboutApplication.Ixmelix
{
    public class UploadResponseImg
    {
        #region INS

        /// <summary>
        /// No check is made on set, so any value, including null, is kept.
        /// </summary>
        public string img_uid
        {
            get;
            set;
        }
        /// <summary>
        /// 表面
        /// </summary>
        public string front_img_id
        {
            get;
            set;
        }
        /// <summary>
        /// 裏面
        /// </summary>
        public string back_img_id
        {
            get;
            set;
        }
        #endregion


    }
}
