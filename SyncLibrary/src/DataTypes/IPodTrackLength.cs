using System;

namespace SyncLibrary.DataTypes
{
    /// <summary>
    /// A track's play time, as the media database stores it (milliseconds).
    /// </summary>
    public class IPodTrackLength
    {
        public IPodTrackLength(uint milliSeconds)
        {
            MilliSeconds = milliSeconds;
        }

        public uint MilliSeconds { get; private set; }

        public override string ToString()
        {
            TimeSpan time = TimeSpan.FromMilliseconds(MilliSeconds);
            return time.Hours > 0 ? time.ToString(@"h\:mm\:ss") : time.ToString(@"m\:ss");
        }
    }

    /// <summary>
    /// A track's rating as the media database stores it: 20 per star, 0 to 100.
    /// </summary>
    public class IPodRating
    {
        public IPodRating(int ratingnum)
        {
            Ratingnum = ratingnum;
        }

        public int Ratingnum { get; private set; }
    }
}
