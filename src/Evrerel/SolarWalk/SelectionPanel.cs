/*
 * Shows solar system bodies in a SelectionControl. Each horizontal section is one body from a
 * fixed tag list, and its vertical list holds that body's moons sorted by position magnitude,
 * followed by its missions. Awake locates the cache loader and the interface camera, hooks click
 * sounds, builds the section and item lists, and gives the control delegates that create
 * InterfaceSolarGameObject views. Opening the panel opens the vertical list. Closing it first
 * closes that list, and only then does UpdateAppearanceProgress slide the content border out and
 * fade the panel's alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SelectionPanel : Panel
    {
        public SelectionControl content;

        /// <summary>
        /// These are matched against SolarObject tags, and their order is the order of the
        /// horizontal sections.
        /// </summary>
        private string[] sections = new string[]{"Sun", "Mercury", "Venus", "Earth", "Mars", "Jupiter", "Saturn", "Uranus", "Neptune", "Pluto"};
        private List<SolarObject> sectionObjects = new List<SolarObject>();
        private Dictionary<SolarObject, List<SolarObject>> itemObjects = new Dictionary<SolarObject, List<SolarObject>>();
        private Vector2 initialBorderMin;
        private Camera interfaceSolarCamera;
        public int interfaceSolarLayer = 31;
        public Control backView;

        private ResourceCacheLoader cacheLoader;

        public override void Awake()
        {
            base.Awake();

            // Both Find calls expect these objects to exist in the scene. A missing one makes the
            // GetComponent call fail.
            cacheLoader = GameObject.Find("/ResourceCacheLoader").GetComponent<ResourceCacheLoader>();

            initialBorderMin = content.BorderMin;
            // Starts the content shifted back by the horizontal design width. For example, with
            // DesignSize.x 200 and an initial y of 10 it starts at -210, and
            // UpdateAppearanceProgress later interpolates from -210 to 10.
            content.BorderMin.y = -content.horizontal.DesignSize.x - initialBorderMin.y;

            interfaceSolarCamera = GameObject.Find("InterfaceSolarCamera").GetComponent<Camera>();
            
            content.SelectionWillChange = (section, index) =>
            {
                Audio.PlayClick();
            };
            content.VerticalWillOpen = (section) =>
            {
                Audio.PlayClick();
            };
            content.VerticalDidClose = (section) =>
            {
                Audio.PlayClick();
            };

            // Must run after the camera lookup, because PrepareContent takes the TransparentSorter
            // from that camera.
            PrepareContent();
        }

        private void PrepareContent()
        {
            // собираем список секций и всех объектов для каждой секции
            foreach (var sectionTag in sections)
            {
                // основное тело секции
                var sectionObject = Objects.Instance.solarObjects.Find(x=>x.tag == sectionTag);
                sectionObjects.Add(sectionObject);

                // список спутников в порядке удаления от тела секции
                var item = new List<SolarObject>(SkyCore.solar.GetMoons(sectionObject));

                // особый случай для Плутона
                if (sectionTag == "Pluto")
                {
                    // Pluto's moon list is replaced by every object tagged "Charon".
                    item = Objects.Instance.solarObjects.FindAll(x => x.tag == "Charon").ToList();
                }
                // The Sun section keeps only its missions.
                if (sectionTag == "Sun")
                    item.Clear();
                // Sorting happens after the Pluto and Sun overrides, so Charon's list is ordered
                // too. The order is ascending by the length of each position vector.
                item.Sort((x,y)=>x.position.magnitude.CompareTo(y.position.magnitude));

                // добавляем миссии средствами linq
                var missions = SkyCore.solar.GetMissions(sectionObject).ToList();
                // On Earth, the "Santa" mission, if present, is moved to the end of the mission
                // list.
                if (sectionTag == "Earth")
                {
                    var santa = missions.Find(x => x.Mission.tag == "Santa");
                    if (santa != null)
                    {
                        missions.Remove(santa);
                        missions.Add(santa);
                    }
                }
                // Each section's list is its bodies first and then the mission objects, keyed by
                // the section's body.
                itemObjects[sectionObject] = item.Concat(
                    missions.ConvertAll(x=>x.Mission)
                ).ToList();
            }

            // Fetched once and captured by both creation delegates.
            TransparentSorter sorter = interfaceSolarCamera.GetComponent<TransparentSorter>();

            // All four delegates index through sectionObjects, so section numbers follow the order
            // of the tag list. Init is called only after all of them are set.
            content.SectionCount = () => sectionObjects.Count;
            content.CreateSection = (index) => {
                var ret = InterfaceSolarGameObject.Create(sectionObjects[index], sorter, gameObject.layer, interfaceSolarLayer);
                return ret;
            };
            content.ItemCount = (section) => itemObjects[sectionObjects[section]].Count;
            content.CreateItem = (section, index) =>
            {
                var ret = InterfaceSolarGameObject.Create(itemObjects[sectionObjects[section]][index], sorter, gameObject.layer, interfaceSolarLayer);
                return ret;
            };

            content.Init();
        }

        private TransparentSorter Sorter
        {
            get
            {
                // Returns null when the interface camera was not found.
                if (interfaceSolarCamera != null)
                    return interfaceSolarCamera.GetComponent<TransparentSorter>();
                else
                    return null;
            }
        }

        public void OnDPadPressed(HardwareInputManager.DPad dpad)
        {
            content.OnDPadPressed(dpad);
        }

        public Control SelectedItem
        {
            get
            {
                // A selection in the vertical list takes priority. The horizontal selection is
                // used only when there is no vertical one.
                Control ret = content.vertical.SelectedItem;
                if (ret == null)
                    ret = content.horizontal.SelectedItem;
                return ret;
            }
        }

        /// <summary>
        /// State for the closing animation. While waitForVerticalClose is set the panel stays fully
        /// shown, and beginAnimationState is the progress value that closing is scaled against.
        /// </summary>
        private bool waitForVerticalClose = false;
        private bool closing = false;
        private float beginAnimationState = 0;
        private float currentAnimationState = 0;

        public bool IsReady
        {
            // True once the resource cache loader reports that it has finished.
            get { return cacheLoader.IsComplete; }
        }

        public override void WillOpen()
        {
            base.WillOpen();
            waitForVerticalClose = false;
            closing = false;
            beginAnimationState = 0;
        }

        public override void DidOpen()
        {
            base.DidOpen();
            // The vertical list opens only after the panel has fully opened.
            content.OpenVertical();
        }

        public override void WillClose()
        {
            base.WillClose();
            // The callback records the progress at the moment the vertical list finishes closing
            // and releases the hold. Until then beginAnimationState stays 1.
            content.CloseVertical(() => { beginAnimationState = currentAnimationState; waitForVerticalClose = false; });
            closing = true;
            waitForVerticalClose = true;
            beginAnimationState = 1;
        }

        public override PanelAnchorType PanelAnchorX
        {
            get { return PanelAnchorType.Full; }
        }

        public override void Update()
        {
            base.Update();
            if (interfaceSolarCamera != null)
            {
                // An orthographic size of half the screen height makes one world unit match one
                // screen pixel vertically.
                interfaceSolarCamera.orthographicSize = Screen.height / 2f;
            }
        }

        public override void UpdateAppearanceProgress (float animationState)
        {
            currentAnimationState = animationState;
            // Example: the vertical list finishes closing at progress 0.6, so beginAnimationState
            // becomes 0.6. A later progress of 0.3 is then used as 0.5, so the slide-out covers
            // the full 1 to 0 range over the remaining time.
            if (waitForVerticalClose)
                animationState = 1;
            else if (closing)
                animationState /= beginAnimationState;
            content.BorderMin.y = Mathf.Lerp(-content.horizontal.DesignSize.x - initialBorderMin.y, initialBorderMin.y, animationState);
            this.alpha = animationState;
        }
    }
}
