namespace Zalsabex.Client.Models
{
    using QuameRio;
    using Zalsabex.IO;
}
