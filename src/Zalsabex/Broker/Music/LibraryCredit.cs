/*
 * Holds an immutable value that ties a credit role, a performer and a credit type to the performer
 * id the credit was first recorded under. Equality compares role, performer and type. The hash
 * uses only role and performer, so credits that differ only in type share a hash but still compare
 * unequal. ToApiCredit turns the value into an API credit that carries the role's name.
 */
using System;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Music
{
    public struct LibraryCredit : IEquatable<LibraryCredit>
    {
        /// <summary>
        /// Kept as given, but it plays no part in equality, hashing or the API credit.
        /// </summary>
        readonly long _original_performerid;
        readonly LibraryCreditRole _role;
        readonly LibraryPerformer _performer;
        readonly CreditType _type;

        public long OriginalPerformerId
        {
            get { return _original_performerid; }
        }

        public LibraryCreditRole Role
        {
            get { return _role; }
        }

        public LibraryPerformer Performer
        {
            get { return _performer; }
        }

        public CreditType Type
        {
            get { return _type; }
        }

        public LibraryCredit(
            LibraryMutationEnv env,
            LibraryCreditRole role,
            long original_performerid,
            LibraryPerformer performer,
            CreditType type)
        {
            _original_performerid = original_performerid;
            _role = role;
            _performer = performer;
            _type = type;
        }

        public override string ToString()
        {
            return string.Format("LibraryCredit[role.name={0},performer.name={1}]", Role.Name, Performer.Name);
        }

        public bool Equals(LibraryCredit other)
        {
            return other.Role == Role && other.Performer == Performer && _type == other._type;
        }

        public override bool Equals(object obj)
        {
            // Any other type, null included, compares unequal.
            if (obj is LibraryCredit)
            {
                var other = (LibraryCredit)obj;
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Role.GetHashCode() ^ Performer.GetHashCode();
        }

        internal Credit ToApiCredit()
        {
            return new Credit(Performer, Role.Name, Type);
        }
    }
}
