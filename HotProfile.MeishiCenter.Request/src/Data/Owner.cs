/*
 * Plain holder for an owner's id, name and department.
 */
namespace HotProfile.MeishiCenter.Request.Data
{
    public class Owner
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Department { get; set; }
    }
}
