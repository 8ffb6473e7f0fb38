using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Stores detailed credit information. This indicates the role a performer plays while being
    /// credited for a work of art.
    /// </summary>
    [ByVal]
    public sealed class Credit
    {
        public Credit()
        { }

        /// <summary>
        /// Fills the same three fields the property setters do.
        /// </summary>
        public Credit(PerformerLite performer, string role, CreditType type)
        {
            Performer = performer;
            Role = role;
            Type = type;
        }

        /// <summary>
        /// The role of that the performer plays. In this case, "Ensemble Pictures" is the role performed by the performer "Masters of Sound".
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// The type of credit in which the performer performs the role for an artistic product.
        /// </summary>
        public CreditType Type { get; set; }

        /// <summary>
        /// The performer providing the role for the given art type
        /// </summary>
        public PerformerLite Performer { get; set; }

        /// <summary>
        /// Used to facilitate comparison.
        /// </summary>
        /// <param name="other">The object to compare to.</param>
        /// <returns>True if the provided object is equivalent to this one.</returns>
        public override bool Equals(object other)
        {
            // Performer is compared by reference, not by value, and Type is ignored, so two
            // credits that differ only in Type are equal.
            return other is Credit && ((object)this.Performer == (object)((Credit)other).Performer) && (this.Role == ((Credit)other).Role);
        }

        public override int GetHashCode()
        {
            // Throws NullReferenceException when Performer or Role is null, so both must be set
            // before a credit goes into a hashed collection.
            return this.Performer.GetHashCode() ^ this.Role.GetHashCode();
        }

        public Credit Clone()
        {
            // Shallow copy: the clone shares the same PerformerLite instance, which keeps it equal
            // to the original.
            return (Credit)this.MemberwiseClone();
        }
    }
}
