namespace AboutTextConverter
{
    /// <summary>SymbolOneByteConvertDictionary.Type: Add puts the file's entries onto the default dictionary, Overwrite uses the file's only.</summary>
    public enum SymbolOneByteConvertType
    {
        Add,
        Overwrite
    }

    /// <summary>NormalizationDictionary.Type: Delete removes the matches, Replace substitutes the target, Change swaps a whole text equal to a source.</summary>
    public enum NormalizationDictionaryType
    {
        Delete,
        Replace,
        Change
    }
}
