/*
 * Pairs an object ID string with a start and an end date.
 */
using Evrerel.Sky;
using SQLite;

public class ObjectLink {
    public string objID;
    public double startJD;
    public double endJD;
}
