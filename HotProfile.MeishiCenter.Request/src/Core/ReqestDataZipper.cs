/*
 * Builds the folder for one request and zips it. ZipAsync creates the folder under the current
 * WorkingFolder, copies every front and back image into the image subfolder under a running
 * number, and replaces each FileData in the source with one pointing at the copy. Only after that
 * does it serialize the source into the folder, so the serialized data refers to the copies; the
 * folder is then zipped.
 */
using HotProfile.MeishiCenter.Request.Data;
using HotProfile.MeishiCenter.Request.Extensions;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Core
{
    /// <summary>
    /// Lays the request out in WorkingFolder/&lt;ZipName&gt; (images copied to ScannedImage/RTnnnnnnnn.ext, the
    /// data files beside them) and zips that folder to &lt;ZipName&gt;.zip.
    /// </summary>
    internal class ReqestDataZipper
    {
        public async Task<FileInfo> ZipAsync(MeishiRequestData source)
        {
            var directory = WorkingFolder.Current.Directory.CreateSubdirectory(Variables.ZipName);
            var imageDirectory = directory.CreateSubdirectory(Variables.MeishiImagesEntryName);
            // One counter runs across fronts and backs: card 1 with a back gets 1 and 2, and a
            // following card without a back gets 3.
            int number = 0;
            foreach (var image in source.MeishiImageFiles)
            {
                image.Front = CopyImage(image.Front, imageDirectory, ++number);
                if (image.Back != null) image.Back = CopyImage(image.Back, imageDirectory, ++number);
            }

            await source.SerializeAsync(directory).ConfigureAwait(false);
            return await directory.ZipAsync().ConfigureAwait(false);
        }

        private static FileData CopyImage(FileData image, DirectoryInfo imageDirectory, int number)
        {
            // The number is formatted with MeishiFileNameFormat under the invariant culture and
            // keeps the source file's extension; the returned FileData keeps the old Id.
            var name = number.ToString(Variables.MeishiFileNameFormat, CultureInfo.InvariantCulture) + image.File.Extension;
            return new FileData(image.Id, image.File.CopyTo(Path.Combine(imageDirectory.FullName, name)));
        }
    }
}
