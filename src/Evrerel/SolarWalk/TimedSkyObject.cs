/*
 * Pairs a sky object's id and type with a SelectTime so they can serve together as a value key.
 * The same object with two different time selections counts as two keys. Equality compares all
 * three fields, and the hash XORs their hashes.
 */
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public struct TimedSkyObject : System.IEquatable<TimedSkyObject>
    {
        public readonly int Id;
        public readonly SkyObjectType Type;
        public readonly SelectTime SelectTime;

        public TimedSkyObject(SkyObject skyObject, SelectTime selectTime)
        {
            // Only the id and type are copied, not the object reference, so skyObject must be
            // non-null.
            Id = skyObject.id;
            Type = skyObject.type;
            SelectTime = selectTime;
        }

        public bool Equals(TimedSkyObject other)
        {
            return Id == other.Id && Type == other.Type && SelectTime.Equals(other.SelectTime);
        }

        public override bool Equals(object obj)
        {
            return obj is TimedSkyObject && Equals((TimedSkyObject)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ Type.GetHashCode() ^ SelectTime.GetHashCode();
        }
    }
}
