/*
 * Holds one device string, assigned after parameterless construction.
 */
namespace RenroVan.Model.CanonScanner
{
    class CanonDevice
    {
        public string Device
        {
            get; set;
        }

        public CanonDevice()
        {
        }
    }
}
