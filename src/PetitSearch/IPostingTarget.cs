namespace PetitSearch
{
    /// <summary>
    /// Receives a token's postings by their positions, either as a full array or as up to three
    /// inline positions with the term frequency.
    /// </summary>
    internal interface IPostingTarget
    {
        void Add(string token, int documentHashId, byte[] positions);

        void Add(string token, int documentHashId, byte pos0, byte pos1, byte pos2, byte termFrequency);
    }
}
