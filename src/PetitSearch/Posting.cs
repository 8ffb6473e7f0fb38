/*
 * Stores where one term occurs in one document: up to four distinct positions sit in byte fields,
 * with 0xFF marking an empty slot, and longer lists keep the given array. AllPositions reads back
 * whichever form is in use, and TermFrequency derives its count from that form.
 */
namespace PetitSearch
{
    internal struct Posting
    {
        private readonly int documentHashId;
        private readonly byte pos0;
        private readonly byte pos1;
        private readonly byte pos2;
        private readonly byte pos3;

        /// <summary>
        /// Non-null only when more than four positions were given; the byte slots then all stay
        /// 0xFF.
        /// </summary>
        private readonly byte[] allPositions;

        public int DocumentHashId => documentHashId;

        /// <summary>
        /// termFrequency is not stored and pos3 stays empty, so this form holds at most three
        /// positions and the count is derived from the filled slots.
        /// </summary>
        public Posting(int documentHashId, byte pos0, byte pos1, byte pos2, byte termFrequency)
        {
            this.documentHashId = documentHashId;
            this.pos0 = pos0;
            this.pos1 = pos1;
            this.pos2 = pos2;

            pos3 = 0xFF;
            allPositions = null;
        }

        public Posting(int documentHashId, byte[] allPositions)
        {
            this.documentHashId = documentHashId;

            // Slots start empty so any not filled below read as absent; an empty input gives
            // TermFrequency 0.
            pos0 = pos1 = pos2 = pos3 = 0xFF;

            if (allPositions.Length > 4)
            {
                this.allPositions = allPositions;
            }
            else
            {
                this.allPositions = null;
                // Example: [3, 3, 7] sets pos0 to 3, skips the repeated 3 so pos1 stays 0xFF, then
                // sets pos2 to 7; the array form keeps duplicates.
                for (int i = 0; i < allPositions.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            pos0 = allPositions[0];
                            break;
                        case 1:
                            if (pos0 != allPositions[1])
                            {
                                pos1 = allPositions[1];
                            }
                            break;
                        case 2:
                            if (pos0 != allPositions[2] && pos1 != allPositions[2])
                            {
                                pos2 = allPositions[2];
                            }
                            break;
                        case 3:
                            if (pos0 != allPositions[3] && pos1 != allPositions[3] && pos2 != allPositions[3])
                            {
                                pos3 = allPositions[3];
                            }
                            break;
                    }
                }
            }
        }

        public IEnumerable<byte> AllPositions
        {
            get
            {
                // Array positions come back in the given order; slot positions come back in slot
                // order, with empty slots skipped.
                if (allPositions is not null && allPositions.Length > 0)
                {
                    foreach (var pos in allPositions)
                    {
                        yield return pos;
                    }
                    yield break;
                }

                if (pos0 != 0xFF) yield return pos0;
                if (pos1 != 0xFF) yield return pos1;
                if (pos2 != 0xFF) yield return pos2;
                if (pos3 != 0xFF) yield return pos3;

            }
        }

        public byte TermFrequency
        {
            get
            {
                if (allPositions is not null && allPositions.Length > 0)
                {
                    // Math.Min keeps arrays longer than 255 from wrapping when cast to byte.
                    return (byte)Math.Min(allPositions.Length, 0xFF);
                }
                // The result is one more than the index of the highest filled slot.
                if (pos3 != 0xFF) return 4;
                if (pos2 != 0xFF) return 3;
                if (pos1 != 0xFF) return 2;
                if (pos0 != 0xFF) return 1;
                return 0;
            }
        }
    }
}
