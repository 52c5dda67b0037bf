/*
 * Holds a Seat number and the display names for four seats, where -1 means no seat and an empty
 * string means an open seat. Count counts the filled names, while Seats always yields all four
 * names in order, empty ones included, so Count can be smaller than the number of items Seats
 * yields.
 */
using Core.Extensions;

namespace Hand_and_foot
{
    public class SeatAssignments
    {
        /// <summary>
        /// -1 is both the initial value and the value Clear restores.
        /// </summary>
        public int Seat { get; set; } = -1;
        public string SeatDisplayName1 { get; set; } = string.Empty;
        public string SeatDisplayName2 { get; set; } = string.Empty;
        public string SeatDisplayName3 { get; set; } = string.Empty;
        public string SeatDisplayName4 { get; set; } = string.Empty;
        public void Clear()
        {
            Seat = -1;
            SeatDisplayName1 = string.Empty;
            SeatDisplayName2 = string.Empty;
            SeatDisplayName3 = string.Empty;
            SeatDisplayName4 = string.Empty;
        }
        public int Count
        {
            get
            {
                int count = 0;
                // Null or empty names are not counted. Example: names "A", "", "C", "" give a
                // count of 2.
                if (SeatDisplayName1.IsNotNullOrEmpty()) count ++;
                if (SeatDisplayName2.IsNotNullOrEmpty()) count ++;
                if (SeatDisplayName3.IsNotNullOrEmpty()) count ++;
                if (SeatDisplayName4.IsNotNullOrEmpty()) count ++;
                return count;
            }
        }
        /// <summary>
        /// A lazy iterator: the properties are read as the sequence is enumerated, so it reflects
        /// the names at that moment.
        /// </summary>
        public IEnumerable<string> Seats
        {
            get
            {
                yield return SeatDisplayName1;
                yield return SeatDisplayName2;
                yield return SeatDisplayName3;
                yield return SeatDisplayName4;
            }
        }
    }
}
