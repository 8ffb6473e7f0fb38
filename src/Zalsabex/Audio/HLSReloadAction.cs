/*
 * Declares five named actions for an HLS reload, internal to this assembly.
 */
namespace Zalsabex.Audio {

	internal enum HLSReloadAction { LegacyPush, LatchAndEnqueue, EnqueueBySequence, Hold, ReanchorByUri }
}
