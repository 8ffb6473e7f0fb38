namespace Zalsabex.Client.Models
{
    using QuameRio;
}
