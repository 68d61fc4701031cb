/*
 * Web view that switches its serialized clipping panel on and off along with itself, before the
 * base enable and disable logic runs.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.Interface
{
    public class WikiView : WebView
    {
        [SerializeField]
        private ClippingPanel clippingPanel;

        public WikiView()
        {
        }

        public override void OnEnableImplEvrerel()
        {
            this.clippingPanel.SetActive(true);

            base.OnEnableImplEvrerel();
        }

        public override void OnDisableImplEvrerel()
        {
            this.clippingPanel.SetActive(false);

            base.OnDisableImplEvrerel();
        }
    }
}
