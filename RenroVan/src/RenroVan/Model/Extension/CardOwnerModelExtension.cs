/*
 * Builds a CardOwnerViewModel from a CardOwnerModel, taking the organization name either as given
 * or from an Organization.
 */
using RenroVan.ViewModel;
using AboutHotProfile.ApiResponse;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.Model.Extension
{
    internal static class CardOwnerModelExtension
    {
        public static CardOwnerViewModel ConvertToViewModel(this CardOwnerModel model, Organization organization, bool isUnassigned = false)
        {
            // Only the organization's Name is used; a null organization throws.
            return ConvertToViewModel(model, organization.Name, isUnassigned);
        }

        public static CardOwnerViewModel ConvertToViewModel(this CardOwnerModel model, string organizationName, bool isUnassigned = false)
        {
            // DefaultTags shares the model's sequence rather than copying it, and IsUnassigned
            // stays false unless passed.
            return new CardOwnerViewModel
            {
                Id = model.Id,
                Code = model.Code,
                Name = model.Name,
                OrganizationName = organizationName,
                BusinessCardPrivateFlg = model.BusinessCardPrivateFlg,
                DefaultTags = model.DefaultTag,
                IsUnassigned = isUnassigned
            };
        }
    }
}
