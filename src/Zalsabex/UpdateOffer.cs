/*
 * Decides whether an offered build differs from a baseline or pending build by ordinal branch name
 * or machine value.
 */
using Eldelin;
using System;

namespace Zalsabex
{
	public static class UpdateOffer
	{
		public static bool IsUpdate( int offeredMachineValue, string offeredBranch, int baselineMachineValue, string baselineBranch )
		{
			if ( !string.Equals( offeredBranch, baselineBranch, StringComparison.Ordinal ) )
			{
				return true;
			}

			// Any difference counts; for example, offered 500 against baseline 512 on the same
			// branch is still true.
			return offeredMachineValue != baselineMachineValue;
		}

		public static bool IsTheBuildAlreadyPending( int offeredMachineValue, string offeredBranch, int pendingMachineValue, string pendingBranch )
		{
			return !IsUpdate( offeredMachineValue, offeredBranch, pendingMachineValue, pendingBranch );
		}
	}
}
