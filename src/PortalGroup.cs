/*
 * Data holders for portal records: a PortalGroup owns a list of PortalInfo objects, each carrying
 * an ID, type fields, source and destination map IDs with target coordinates and radii, an object
 * ID, a kind index and view coordinates.
 */
using System.Collections.Generic;

namespace BinXmlConverter.Classes;

public sealed class PortalGroup
{
    /// <summary>
    /// Starts as an empty list, but the public setter allows replacing it, including with null.
    /// </summary>
    public List<PortalInfo> Portals { get; set; } = new List<PortalInfo>();
}

public sealed class PortalInfo
{
    public uint s_dwPortalID { get; set; }
    public uint s_dwPortalType { get; set; }
    public uint s_dwSrcMapID { get; set; }
    public int s_nSrcTargetX { get; set; }
    public int s_nSrcTargetY { get; set; }
    public int s_nSrcRadius { get; set; }
    public uint s_dwDestMapID { get; set; }
    public int s_nDestTargetX { get; set; }
    public int s_nDestTargetY { get; set; }
    public int s_nDestRadius { get; set; }
    public int s_ePortalType { get; set; }
    public uint s_dwUniqObjectID { get; set; }
    public int s_nPortalKindIndex { get; set; }
    public int s_nViewTargetX { get; set; }
    public int s_nViewTargetY { get; set; }
}
