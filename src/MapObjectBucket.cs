/*
 * Plain data containers: a MapObjectBucket holds MapObjectInstance entries under an ObjectId, and
 * each instance holds a list of MapObjectFactor values, with no logic here.
 */
namespace BinXmlConverter.Classes {
    public sealed class MapObjectBucket {
        public uint ObjectId { get; set; }
        public List<MapObjectInstance> Objects { get; set; } = new List<MapObjectInstance>();
    }

    public sealed class MapObjectInstance {
        public int OrderNumber { get; set; }
        public List<MapObjectFactor> Factors { get; set; } = new List<MapObjectFactor>();
    }

    public sealed class MapObjectFactor {
        public int OpenType { get; set; }
        public int FactorCount { get; set; }
        public uint Factor { get; set; }
    }
}
