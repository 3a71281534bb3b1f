namespace AboutRestResponse.Schemas
{
    /// <summary>
    /// 017's HLCWizardSettings names this namespace in a using; no type of it is used anywhere in the code.
    /// The reply schemas themselves are the data contracts of Auth, Applications and Indexes.
    /// </summary>
    internal static class SchemasNamespace
    {
    }
}
