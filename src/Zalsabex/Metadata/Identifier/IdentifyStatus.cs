/*
 * Lists identification outcomes, separating a definite no-match from temporary, network and halted
 * failures.
 */
using System.Runtime.CompilerServices;

namespace Zalsabex.Metadata.Identifier
    {
    public enum IdentifyStatus
        {
        Identified,
        CouldNotIdentify,
        TemporaryFailure,
        NetworkFailure,
        Halted,
        }
    }
