/*
 * Holds an organization tree as view-side objects: OrganizationModel pairs the top-level
 * departments with the unassigned group, and each DepartmentModel carries its own child
 * departments. The constructors copy the given sequences with ToArray into ReadOnlyCollection
 * wrappers, so later changes to a source sequence are not seen. A null sequence makes ToArray
 * throw.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenroVan.Model
{
    public class OrganizationModel
    {
        public OrganizationModel(IEnumerable<DepartmentModel> departments, UnassignedModel unassigned)
        {
            Departments = new ReadOnlyCollection<DepartmentModel>(departments.ToArray());
            Unassigned = unassigned;
        }

        public ReadOnlyCollection<DepartmentModel> Departments { get; set; }

        public UnassignedModel Unassigned { get; set; }
    }

    public class UnassignedModel
    {
        public UnassignedModel(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class DepartmentModel
    {
        public DepartmentModel(int id, string name, bool isChecked, IEnumerable<DepartmentModel> departments)
        {
            Id = id;
            Name = name;
            IsChecked = isChecked;
            Departments = new ReadOnlyCollection<DepartmentModel>(departments.ToArray());
        }

        public int Id { get; }

        public string Name { get; }

        public bool IsChecked { get; }

        public ReadOnlyCollection<DepartmentModel> Departments { get; set; }
    }
}
