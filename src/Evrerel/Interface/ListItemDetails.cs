using System;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// The right part of a list row; it shows the child named after CurrentType (none for None).
    /// A tap on a shown button raises OnDetailClick.
    /// </summary>
    public class ListItemDetails : Control
    {
        public enum ItemDetailsType
        {
            None,
            Details,
            FinishButton,
            Group,
            Pointer
        }

        ItemDetailsType currentType;

        public Action<Button> OnDetailClick { get; set; }

        public ItemDetailsType CurrentType
        {
            get { return currentType; }
            set
            {
                currentType = value;
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(child.name == value.ToString());
                }
            }
        }

        public override void Awake()
        {
            base.Awake();
            foreach (Button b in GetComponentsInChildren<Button>(true))
            {
                b.OnButtonClick = (who) =>
                {
                    if (OnDetailClick != null)
                    {
                        OnDetailClick(who);
                    }
                };
            }
            CurrentType = currentType;
        }
    }
}
