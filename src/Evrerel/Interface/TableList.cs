/*
 * A scrolling two-column table of key/value rows that follows the app's imperial or metric
 * setting. Callers pass full key and value lists to the public UpdateTable, and the private
 * UpdateTable then filters out keys for the other unit system, localizes the key names and makes
 * sure enough pooled TableRow objects exist. Update rebuilds the table when the unit setting
 * changes. OnLayout then sizes and fills the rows and resets the list, so the row heights reported
 * through GetItemSpace come from the current texts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    public class TableList : ListControl
    {
        /// <summary>
        /// Pool of row controls. It only grows, and row i is reused for the i-th visible entry on
        /// every rebuild.
        /// </summary>
        private List<TableRow> tableRows = new List<TableRow>();

        /// <summary>
        /// Unfiltered input as given to the public UpdateTable. These lists are matched by index,
        /// so _allValues needs at least as many entries as _allKeys.
        /// </summary>
        private List<string> _allKeys;
        private List<string> _allValues;

        /// <summary>
        /// Filtered and localized lists that are actually shown. Both stay null until the first
        /// UpdateTable call.
        /// </summary>
        private List<string> tableKeys;
        private List<string> tableValues;

        //обход бага с привязкой к границам
        private bool needsReload = false;
        private Vector2 prevSize = Vector2.zero;

        public System.Action OnItemClickAction;
        /// <summary>
        /// Unit setting used for the last build. Update compares against it to detect a switch.
        /// </summary>
        private bool _prevIsImperial;

        public TableList()
        {
        }

        public override int ItemCount(int section)
        {
            return tableKeys.Count;
        }

        public override float GetItemSpace(int section, int index)
        {
            // A row's height depends on its text, so it is only correct after OnLayout has called
            // SetTexts on that row.
            return tableRows[index].Height;
        }

        public override Control CreateItem(int section, int index)
        {
            // Rows alternate colours, starting with "evenRowColor" at index 0.
            string styleTag = ((index % 2 == 0) ? "evenRowColor" : "oddRowColor");
            tableRows[index].Colorize(Styles.Instance.ColorByKey(styleTag));
            return tableRows[index];
        }

        public override void Update()
        {
            base.Update();
            bool isImperial = SolarWalk.States.isImperial;
            // A rebuild happens only if data has already been supplied; before the first
            // UpdateTable(keys, values) there is nothing to filter.
            if (isImperial != _prevIsImperial && _allKeys != null)
            {
                UpdateTable();
            }
            _prevIsImperial = isImperial;
        }

        public override void OnLayout()
        {
            if (this.tableKeys == null)
                return;
            
            // Width and text go in before ResetContent, so the list measures each row with its
            // final content.
            for (int i = 0; i < tableKeys.Count; i++)
            {
                tableRows[i].SetExpectedWidth(size.x);
                tableRows[i].SetTexts(this.tableKeys[i], this.tableValues[i]);
            }

            if (needsReload)
            {
                this.ResetContent();
                needsReload = false;
            }

            // A size change rewraps the text and changes the row heights, so the content is
            // rebuilt and scrolled back to the top.
            if(prevSize != size)
            {
                prevSize = size;
                this.ResetContent();
                ScrollToItem(0, 0, false);
            }

            base.OnLayout();
        }

        private bool NeedShowKey(string key)
        {
            bool isImperial = SolarWalk.States.isImperial;
            // A key containing "IMPERIAL" appears only in imperial mode, and one containing
            // "METRIC" only in metric mode. Because "IMPERIAL" is checked first, a key containing
            // both words follows the imperial rule. Any other key is always shown.
            if (key.Contains("IMPERIAL"))
            {
                return isImperial;
            }
            else if (key.Contains("METRIC"))
            {
                return !isImperial;
            }
            return true;
        }

        public void UpdateTable(List<string> keys, List<string> values)
        {
            _allKeys = keys;
            _allValues = values;

            // Recording the current mode here stops Update from seeing a false change and
            // rebuilding a second time on the next frame.
            _prevIsImperial = SolarWalk.States.isImperial;

            UpdateTable();
        }

        private void UpdateTable()
        {

            tableKeys = new List<string>();
            tableValues = new List<string>();

            int cnt = _allKeys.Count;
            for (int i = 0; i < cnt; i++)
            {
                string key = _allKeys[i];
                if (NeedShowKey(key))
                {
                    // The table shows the localized name looked up as key + "_TAG_NAME" in the
                    // "infotags" table. The value text is added unchanged.
                    tableKeys.Add(Localization.Localize(key + "_TAG_NAME", "infotags"));
                    tableValues.Add(_allValues[i]);
                }
            }

            // The actual reload is deferred to the next OnLayout, after the rows have received
            // their new texts.
            needsReload = true;

            string path = "Prefabs/Interface/Info/TableRow";
            GameObject prefab = null;

            for (int i = 0; i < tableKeys.Count; i++)
            {
                if (tableRows.Count <= i)
                {
                    // The prefab is loaded at most once per call, and only when a new row has to
                    // be created.
                    if (prefab == null)
                    {
                        prefab = (GameObject)Resources.Load(path);
                    }
                    GameObject go = UnityEngine.Object.Instantiate<GameObject>(prefab);
                    tableRows.Add(go.GetComponent<TableRow>());
                    tableRows[i].gameObject.transform.parent = transform;
                    // A new row is parented under the list and starts inactive until the list
                    // hands it out through CreateItem.
                    tableRows[i].SetActive(false);
                }
            }
        }

        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            // Always false. The rows belong to the tableRows pool and CreateItem hands them out
            // again.
            return false;
        }

        public override void OnEnableImplEvrerel()
        {
            // The clipping panel is switched on and off together with the list, before the base
            // enable or disable logic runs.
            this.clippingPanel.SetActive(true);

            base.OnEnableImplEvrerel();
        }

        public override void OnDisableImplEvrerel()
        {
            this.clippingPanel.SetActive(false);

            base.OnDisableImplEvrerel();
        }

        public override void OnItemClick(int section, int index)
        {
            // The same action fires whatever row is clicked. The index is ignored.
            if (null != OnItemClickAction)
            {
                OnItemClickAction();
            }
        }
    }
}
