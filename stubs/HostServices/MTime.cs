// Stand-in for the host media engine's time value: seconds as a double, with the engine's
// special values (unassigned, plus and minus infinity).
using System;
using System.Globalization;

namespace Braveren.PinnacleServices
{
    public struct TimeValue
    {
        public double seconds;
    }

    public struct MTime : IComparable<MTime>, IEquatable<MTime>
    {
        public static readonly MTime Zero = new MTime(0.0);
        public static readonly MTime Unassigned = new MTime(double.NaN);
        public static readonly MTime PInfinity = new MTime(double.PositiveInfinity);
        public static readonly MTime MInfinity = new MTime(double.NegativeInfinity);

        double _seconds;

        public MTime(double seconds)
        {
            _seconds = seconds;
        }

        public double Seconds { get { return _seconds; } }

        /// <summary>The time of a value counted in units of 1/timescale seconds.</summary>
        public void SetValue(long value, long timescale)
        {
            _seconds = (double)value / timescale;
        }

        public TimeValue GetTime()
        {
            return new TimeValue { seconds = _seconds };
        }

        /// <summary>Rounds the time itself to whole frames of the given length and hands it back.</summary>
        public MTime Align(double frameLength)
        {
            if (frameLength > 0 && !IsInfinity && IsAssigned)
                _seconds = Math.Round(_seconds / frameLength) * frameLength;
            return this;
        }

        /// <summary>A copy of the time rounded to whole frames of the given length; the time stays as it is.</summary>
        public MTime Aligned(double frameLength)
        {
            MTime copy = this;
            return copy.Align(frameLength);
        }

        /// <summary>The time cut down to whole frames of the given length.</summary>
        public MTime Trunc(double frameLength)
        {
            return new MTime(Math.Floor(_seconds / frameLength) * frameLength);
        }

        /// <summary>The smallest time after this one.</summary>
        public MTime VariedUp()
        {
            return new MTime(_seconds + 1e-9);
        }

        public bool IsUnassigned { get { return double.IsNaN(_seconds); } }
        public bool IsAssigned { get { return !double.IsNaN(_seconds); } }
        public bool IsInfinity { get { return double.IsInfinity(_seconds); } }
        public bool IsPInfinity { get { return double.IsPositiveInfinity(_seconds); } }
        public bool IsMInfinity { get { return double.IsNegativeInfinity(_seconds); } }

        public static implicit operator double(MTime t) { return t._seconds; }
        public static implicit operator MTime(double seconds) { return new MTime(seconds); }

        public static MTime operator +(MTime a, MTime b) { return new MTime(a._seconds + b._seconds); }
        public static MTime operator -(MTime a, MTime b) { return new MTime(a._seconds - b._seconds); }
        public static MTime operator -(MTime a) { return new MTime(-a._seconds); }
        public static MTime operator *(MTime a, double f) { return new MTime(a._seconds * f); }
        public static MTime operator /(MTime a, double f) { return new MTime(a._seconds / f); }
        public static MTime operator /(MTime a, int f) { return new MTime(a._seconds / f); }
        public static double operator /(MTime a, MTime b) { return a._seconds / b._seconds; }
        public static bool operator <(MTime a, MTime b) { return a._seconds < b._seconds; }
        public static bool operator >(MTime a, MTime b) { return a._seconds > b._seconds; }
        public static bool operator <=(MTime a, MTime b) { return a._seconds <= b._seconds; }
        public static bool operator >=(MTime a, MTime b) { return a._seconds >= b._seconds; }
        public static bool operator ==(MTime a, MTime b) { return a.Equals(b); }
        public static bool operator !=(MTime a, MTime b) { return !a.Equals(b); }

        /// <summary>Unassigned equals only Unassigned.</summary>
        public bool Equals(MTime other)
        {
            return _seconds.Equals(other._seconds);
        }

        public override bool Equals(object obj)
        {
            return obj is MTime && Equals((MTime)obj);
        }

        public override int GetHashCode()
        {
            return _seconds.GetHashCode();
        }

        public int CompareTo(MTime other)
        {
            return _seconds.CompareTo(other._seconds);
        }

        public override string ToString()
        {
            return _seconds.ToString(CultureInfo.InvariantCulture);
        }
    }
}
