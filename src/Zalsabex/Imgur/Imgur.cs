// Stand-in for the Imgur image-upload service (a host this rebuild does not reach): every upload
// answers NotAvailable, so the share page's Imgur button runs and reports that the service can't
// be reached.
using System.IO;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.Imgur
{
    public class Imgur
    {
        /// <summary>Uploads an image; the answer holds the link to it.</summary>
        public Task<Result<string>> UploadImage(Stream image)
        {
            return Task.FromResult(new Result<string>(Status.NotAvailable));
        }
    }
}
