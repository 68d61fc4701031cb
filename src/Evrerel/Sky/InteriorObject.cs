/*
 * Plain record of a named object with a parent ID, layer, radius and angle, and no behavior.
 */
using SQLite;
using Evrerel.Sky;

namespace Evrerel.Sky {
    public class InteriorObject {
        public string name { get; set; }
        public int parentID { get; set; }
        public int layer { get; set; }
        public float radius { get; set; }
        public float angle { get; set; }
    }
}
