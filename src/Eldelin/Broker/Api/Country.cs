/*
 * Pairs a country's ISO code with its display name.
 */
namespace Eldelin.Broker.Api
{
    public class Country
    {
        public string ISO { get; set; }
        public string Name { get; set; }

        public Country() { }

    }
}
