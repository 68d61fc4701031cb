/*
 * Camera component that orders registered objects before each cull, from farthest to nearest, and
 * gives each its index, so index 0 is the farthest. Objects register with a name tag and an
 * optional shift. RemoveObject drops entries by object alone or by object plus tag.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class TransparentSorter : MonoBehaviour
{
    List<SortHelper> list = new List<SortHelper>();

    public TransparentSorter(){
    }

    public interface ISortHelperObject{
        void OnTransparentSort(TransparentOrderInfo info);
        /// <summary>
        /// These members match Component's, so a MonoBehaviour satisfies the interface without
        /// extra code.
        /// </summary>
        bool isActiveAndEnabled{get;}
        Transform transform{get;}
    }

    public struct TransparentOrderInfo{
        public int order;
    }

    class SortHelper
    {
        public ISortHelperObject go;
        public float sqrMagnitude;
        /// <summary>
        /// Serves as a matching key for RemoveObject(go, methodName).
        /// </summary>
        public string methodName;
        public float shift;
        public SortHelper() { }
    }

    public void AddObject(ISortHelperObject _go, string _methodName)
    { 
        list.Add(new SortHelper { go = _go, methodName = _methodName}); 
    }
    public void AddObject(ISortHelperObject _go, string _methodName, float _shift)
    { 
        // The shift is stored squared and subtracted from the squared distance. For example,
        // distance 10 (squared 100) with shift 3 gives 91, so the object sorts as if nearer.
        list.Add(new SortHelper { go = _go, methodName = _methodName, shift = _shift*_shift}); 
    }

    public void RemoveObject(ISortHelperObject go)
    {
        list.RemoveAll(h=>h.go == go);
    }

    public void RemoveObject(ISortHelperObject go, string methodName)
    {
        list.RemoveAll(h=>h.go == go && h.methodName == methodName);
    }

    void Start()
    {
    }

    void OnPreCull()
    {
        for (int i = 0; i < list.Count; i++)
        {
            var h = list[i];
            h.sqrMagnitude = (transform.position - h.go.transform.position).sqrMagnitude - h.shift;
    }
        // Descending sort, so larger squared distances come first.
        list.Sort((x, y) => y.sqrMagnitude.CompareTo(x.sqrMagnitude));

        for (int i = 0; i < list.Count; i++)
        {
            var h = list[i];
            // The list position after sorting becomes the object's order value.
            TransparentOrderInfo info = new TransparentOrderInfo(){order = i};
                h.go.OnTransparentSort(info);
    }
}
}
