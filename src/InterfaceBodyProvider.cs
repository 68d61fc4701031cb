/*
 * Supplies fixed body values through IBodyProvider: position comes from the transform's local
 * position, rotation and light position come from fields, and every radius-like value comes from
 * the single radius field. LightDirection is the normalized body-to-light vector.
 * CurrentRadiusScale is radius divided by nine, so the default 100 gives about 11.1.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Interface;

public class InterfaceBodyProvider: MonoBehaviour, IBodyProvider
{
    public Vector3 lightPosition = Vector3.one;
    public Quaternion rotation = Quaternion.identity;
    public float radius = 100.0f;
    public int lod = 1;
    
    #region IBodyProvider implementation
		public virtual int LODNumber(){ return lod; }	   
	    public void CalculateMatrix (ref Matrix4x4 mvp1, Transform transform)
	    {
	       // no-op
	    }	
	    public Vector3D Position { get { return (Vector3D)transform.localPosition; } }
	    public QuaternionD Rotation { get { return (QuaternionD)rotation;} }
	
	    public Vector3D LightPosition { get { return (Vector3D)lightPosition; } }
	    public Vector3D LightDirection { get { return (LightPosition - Position).normalized; } }
	    
	    public float PixelSize { get { return radius; } }
	    public double SurfaceRadius { get { return radius; } }
	    public double Radius { get { return radius; } }
	    public float CurrentRadiusScale { get { return radius / 9; } }
	    public bool UseFakeDistance { get { return false; } }
	#endregion
}
