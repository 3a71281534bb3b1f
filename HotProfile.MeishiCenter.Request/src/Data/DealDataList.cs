namespace HotProfile.MeishiCenter.Request.Data
{
    /// <summary>
    /// DealData.xml; the code only serializes it and names none of its members.
    /// </summary>
    public class DealDataList
    {
    }

    /// <summary>
    /// DealDetailData.xml; the code only serializes it and names none of its members.
    /// </summary>
    public class DealDetailDataList
    {
    }
}
