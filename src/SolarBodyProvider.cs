/*
 * Adapts a SolarObject to IBodyProvider for rendering. Position and sizes come from the object and
 * the viewer, rotation from the current time, and light from the sun. The constructor checks the
 * segment active at the current time just once; if it is Stationary, a fixed upward shift is
 * stored for CalculateMatrix. That shift is not recomputed if the segment later changes. A null
 * object is tolerated by the constructor and leaves the shift at zero.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

public class SolarBodyProvider : IBodyProvider {
    SolarObject solarObject;
    Vector3 shift;
    public SolarBodyProvider(SolarObject solarObject) {
        this.solarObject = solarObject;
        if (solarObject != null) {
            SolarOrbit orbit = solarObject.baseObject.OrbitByJD(TimeManager.Instance.JD);
            if (orbit.orbitType == SolarOrbit.OrbitType.Stationary) {
                // The shift is 1.9/7.6, that is 0.25 units along up, in model space.
                shift = Vector3.up * (float)(1.9 / 7.6);
            }
        }
    }

    public virtual int LODNumber() {
        return SkyCoreBase.Viewer.LODNumber(solarObject);
    }

    public void CalculateMatrix(ref Matrix4x4 mvp1, Transform transform) {
        // The shift is rotated by the transform and scaled by the length of its localScale, so it
        // follows the model's orientation and size.
        BaseBody.CalculateMatrix(ref mvp1, solarObject, transform, (Vector3D)(transform.rotation * shift * transform.localScale.magnitude));
    }

    public Vector3D Position {
        get {
            return solarObject.position;
        }
    }
    public QuaternionD Rotation {
        get {
            return solarObject.baseObject.GetLocalRotation(TimeManager.Instance.JD);
        }
    }

    public Vector3D LightPosition {
        get {
            return Objects.sun.position;
        }
    }
    public Vector3D LightDirection {
        get {
            // This is a unit vector pointing from the body toward the sun.
            return (LightPosition - Position).normalized;
        }
    }

    public float PixelSize {
        get {
            return SkyCoreBase.Viewer.PixelSize(solarObject);
        }
    }
    public double SurfaceRadius {
        get {
            return SkyCoreBase.Viewer.SurfaceRadius(solarObject);
        }
    }

    public double Radius {
        get {
            return solarObject.baseObject.Radius;
        }
    }

    public float CurrentRadiusScale {
        get {
            return solarObject.currentRadiusScale;
        }
    }

    public bool UseFakeDistance {
        get {
            return true;
        }
    }
}
