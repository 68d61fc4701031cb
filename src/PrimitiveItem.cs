/*
 * A dock item drawn as a Unity sphere with a random colour, which layout scales to the item size
 * and tints by the dock's light and alpha.
 */
using UnityEngine;

public class PrimitiveItem : DockItem
{
    public Color ownColor;

    public static PrimitiveItem CreateSphere(string name, Material material = null)
    {
        var pi = GameObject.CreatePrimitive(PrimitiveType.Sphere).AddComponent<PrimitiveItem>();
        // Normalising gives the random colour vector unit length, so (1, 1, 0) becomes about
        // (0.71, 0.71, 0).
        Vector3 col = new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)).normalized;
        pi.ownColor = new Color(col.x, col.y, col.z, 1);
        if (material != null)
            pi.GetComponent<MeshRenderer>().material = material;
        pi.GetComponent<MeshRenderer>().material.color = pi.ownColor;
        pi.name = name;
        return pi;
    }

    public override void OnLayout ()
    {
        transform.localScale = size.x * Vector3.one;
        Color objCol = ownColor * lightColorComponent;
        objCol.a = finalAlpha;
        gameObject.GetComponent<MeshRenderer>().material.color = objCol;
    }
}
