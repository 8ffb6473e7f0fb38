namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Where the phase 2 census keeps its paused position and its fresh snapshot allowance.
	/// </summary>
	internal interface IPhase2CheckpointStore
	{
		bool TryRead(out Phase2Checkpoint cp);
		void Write(Phase2Checkpoint cp);
		void Clear();
		int ReadFreshAttempts(int epoch);
		void WriteFreshAttempts(int epoch, int attempts);
		void ClearFreshAttempts();
	}
}
