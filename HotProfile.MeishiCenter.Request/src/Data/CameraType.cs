using HotProfile.MeishiCenter.Request.Core;

namespace HotProfile.MeishiCenter.Request.Data
{
    /// <summary>
    /// 名刺画像の撮影方式を定義します。<br/>
    /// 撮影方式を定義させます。<br/>
    /// <br/>
    /// <see cref="CameraType.SingleShot" />: 片面撮影、速度優先撮影時に使用します。<br/>
    /// <see cref="CameraType.MultiShot" />: 画質優先撮影時に使用します。<br/>
    /// <br/>
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// 片面撮影、速度優先撮影
        /// </summary>
        [StringValue("single_shot")]
        SingleShot,

        /// <summary>
        /// 画質優先撮影
        /// </summary>
        [StringValue("multi_shot")]
        MultiShot,
    }
}
