/*
 * A three-way visibility setting; Default is 0, so unset fields hold Default.
 */
namespace AboutWpfControl.Workers
{
    public enum DetailView
    {
        Default,
        Invisible,
        Visible,
    }
}
