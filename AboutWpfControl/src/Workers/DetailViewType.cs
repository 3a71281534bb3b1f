using System;

namespace AboutWpfControl.Workers
{
    /// <summary>
    /// Normal is the zero value, so an unset field displays as Normal.
    /// </summary>
    public enum DetailViewType
    {
        Normal,
        Phone,
        Map,
        Address,
        BusinessCard,
        Web,
        Email,
        Zip,
        Image,
        Invisible,
        Relation,
        Enum,
        // The spellings RenroVan (004) uses, each naming one of the values above.
        None = Normal,
        Mail = Email,
        Relationship = Relation,
        HttpLink = Web,
        NoLinkWaste = Invisible,
    }
}
