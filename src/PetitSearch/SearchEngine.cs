namespace PetitSearch
{
    /// <summary>
    /// The index engine a library search asks for; where none is asked for, the PetitSearch index
    /// itself serves.
    /// </summary>
    public enum SearchEngine
    {
        TantivyMemoryMapped
    }
}
