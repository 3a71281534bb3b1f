namespace AboutWpfControl.Workers
{
    /// <summary>
    /// 特殊項目区分
    /// </summary>
    public enum SpecialType
    {
        /// <summary>
        /// None is the zero value; Lng and Lat mark longitude and latitude fields.
        /// </summary>
        None,
        Lng,
        Lat,
        // The spellings RenroVan (004) uses, each naming one of the values above.
        Long = Lng,
    }
}
