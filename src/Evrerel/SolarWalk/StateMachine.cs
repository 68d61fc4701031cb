/*
 * Holds which interface panel is active, starting at NoPanel, and raises ActivePanelChanged only
 * when that value actually changes. The setter is private, so only this class can switch panels.
 */
using System;
using UnityEngine;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Машина состояния скрипта
    /// </summary>
    public class StateMachine : MonoBehaviour
    {
        public InterfaceScript interfaceScript;

        public enum Panel
        {
            Sky,
            Select,
            Info,
            Tutorial,
            NoPanel
        }

        /// <summary>
        /// Событие смены активной панели
        /// </summary>
        public Action ActivePanelChanged;
        private Panel activePanel = Panel.NoPanel;
        public Panel ActivePanel
        {
            get
            {
                return activePanel;
            }
            private set
            {
                // Assigning the current value again is ignored, so subscribers are notified once
                // per real change.
                if (activePanel != value)
                {
                    activePanel = value;
                    // With no subscribers the change is stored silently.
                    if (ActivePanelChanged != null)
                        ActivePanelChanged();
                }
            }
        }
    }
}
