/*
 * Holds one planet record as plain settable properties, and ToString joins most of them into a
 * single text line.
 */
namespace Evrerel.Sky
{
    public class PlanetObject
    {
        public PlanetObject()
        {
        }
        public int id { get; set; }
        public string name { get; set; }
        public int parentID { get; set; }
        public float radius { get; set; }
        public float fakeRadiusScale { get; set; }
        public float fakeOrbitScale { get; set; }
        public float fakeGlobalScale { get; set; }
        public bool selectable { get; set; }
        public int hasModel { get; set; }
        public bool hasMissions { get; set; }

        public override string ToString()
        {
            // Output starts with id, parentID and name joined by colons, e.g. "3:0:Earth", then
            // the radius and the three fake scales; selectable, hasModel and hasMissions are left
            // out.
            return id + ":" + parentID + ":" + name + " radius:" + radius + " fakeRadiusScale:" + fakeRadiusScale + " fakeOrbitScale:" + fakeOrbitScale + " fakeGlobalScale: " + fakeGlobalScale;
        }
    }
}
