namespace AiModule
{
    public class AiQueryLimit
    {
        /// <summary>
        /// When Max is set to this, Consume and RollBack leave Remaining at -1.
        /// </summary>
        public const int NoLimit = -1;

        public int Max { get; }
        public int Remaining { get; private set; }

        public AiQueryLimit(int max)
        {
            Max = max;
            Remaining = max;
        }

        /// <summary>
        ///     Decrement the count of remaining queries. If the count is
        ///     already 0, don't decrement it any further.
        /// </summary>
        public int Consume()
        {
            if (Max != NoLimit && Remaining > 0)
                Remaining -= 1;
            return Remaining;
        }

        /// <summary>
        ///     Rollback the query count, so that a failed query doesn't count against the user.
        /// </summary>
        public int RollBack()
        {
            // Capped at Max: with Max 3 and Remaining 3, RollBack returns 3.
            if (Max != NoLimit && Remaining < Max)
                Remaining++;
            return Remaining;
        }
    }
}
