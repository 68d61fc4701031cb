using Evrerel.Sky;

/// <summary>
/// Holds a mission's orbit description. Kind selects the OrbitBuilder and ParentID identifies the
/// parent body. The other fields parallel the element, surface-point and orbit columns of the
/// mission rows.
/// </summary>
public class OrbitData {
    public OrbitKind Kind { get; set; }
    public int ParentID { get; set; }
    public double Epoch { get; set; }
    public double Period { get; set; }
    public double SemiMajorAxis { get; set; }
    public double Eccentricity { get; set; }
    public double Inclination { get; set; }
    public double AscendingNode { get; set; }
    public double ArgOfPericenter { get; set; }
    public double MeanAnomaly { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Orbit { get; set; }
};
