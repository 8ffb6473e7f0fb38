using System;

namespace Eldelin.Audio
{    
    /// <summary>
    /// Encapsulates sound card HW.
    /// </summary>
    public interface ISoundCard
    {
        /// <summary>
        /// Number of outputs on this card.
        /// </summary>
        Int32 OutputCount { get; }
        
        /// <summary>
        /// Returns a path that may be used to drive the specified output.
        /// </summary>
        ISoundCardOutput Open(Int32 output);
    }
}
