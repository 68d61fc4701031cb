/*
 * Two BaseBody variants that scale the body by the provider's surface radius. PointBody writes the
 * scale only when its cache reports a change, while SolarBody also applies the provider's rotation
 * and loads resources every frame while visible.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class PointBody : BaseBody
	{
		private Cache<IBodyProvider,int,float> _scaleCached = 
			new Cache<IBodyProvider, int, float>( (x,_)=>(float)(x.SurfaceRadius));

		protected override void UpdateScale()
		{
			if( _scaleCached.IsNew( bodyObject, 0 ) ) transform.localScale = Vector3.one * _scaleCached.CachedData( bodyObject, 0 );
		}
	}
    public class SolarBody : BaseBody
    {
        protected override void Update()
        {
            base.Update();
            if(!IsVisible)
                return;
            LoadResources();
        }

        protected override void UpdateScale()
        {
            transform.localScale = Vector3.one * (float)bodyObject.SurfaceRadius;
        }

        public override void UpdateTransformation()
        {
            // Rotation is set before the base call so the matrix computed there already uses it.
            transform.localRotation = (Quaternion)bodyObject.Rotation;
            base.UpdateTransformation();
        }
    }
	

}
