/*
 * Turns a loaded Model.Organizations into a tree of plain nodes for binding. SetOrganizations
 * empties the observable root list, adds one converted node per department, then appends a single
 * unassigned node when the model's unassigned entry is not empty. Conversion recurses over child
 * organizations, copying id, name and checked state, so each call rebuilds the whole tree from
 * scratch and nodes from an earlier call are dropped.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenroVan.ViewModel
{
    /// <summary>
    /// 組織ツリーの節 (部署、または未所属)
    /// </summary>
    public class Organization
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public bool IsChecked { get; set; }

        public bool IsUnassigned { get; set; }

        public List<Organization> Children { get; } = new List<Organization>();
    }

    /// <summary>
    /// 組織ツリー (OrganizationTreeControl の DataContext)
    /// </summary>
    public class OrganizationTreeViewModel
    {
        public ObservableCollection<Organization> Organizations { get; } = new ObservableCollection<Organization>();

        /// <summary>
        /// 読み込んだ部署のツリーと、名前があれば未所属を並べる
        /// </summary>
        public void SetOrganizations(Model.Organizations organizations)
        {
            Organizations.Clear();
            foreach (var department in organizations.Departments)
            {
                Organizations.Add(Convert(department));
            }
            if (!organizations.Unassigned.IsEmpty())
            {
                // The unassigned node has no Id and no children; IsUnassigned is what sets it
                // apart from a department.
                Organizations.Add(new Organization { Name = organizations.Unassigned.Name, IsUnassigned = true });
            }
        }

        private static Organization Convert(Model.Organization model)
        {
            var organization = new Organization { Id = model.Id, Name = model.Name, IsChecked = model.IsChecked };
            organization.Children.AddRange(model.ChildOrganizations.Select(Convert));
            return organization;
        }
    }
}
