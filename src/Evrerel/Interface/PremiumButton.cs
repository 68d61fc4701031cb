/*
 * Binds a button to one store product. Assigning StoreId fills the optional title and price labels
 * from StoreManager, localized, and replaces the click handler with one that plays a click and
 * buys that product. Start does the same for an id that is already present when the component
 * starts. The setter ignores an unchanged id, so Start cannot simply reassign the id.
 */
namespace Evrerel.Interface
{
    using UnityEngine;

    public class PremiumButton : Button
    {
        /// <summary>
        /// When true, a "*" is appended to the price text. It is read only while the labels are
        /// being filled, so changing it later has no effect until the next id change or Start.
        /// </summary>
        public bool astericsEnabled;
        protected string _storeId;
        [SerializeField] protected SpriteText _title;
        [SerializeField] protected SpriteText _price;
        public string StoreId
        {
            get { return _storeId; }
            set
            {
                // Assigning the same id again does not refresh the labels or the handler.
                if (value != _storeId)
                {
                    // Assigning null also drops any other handlers that were attached to
                    // OnButtonClick.
                    OnButtonClick = null; // чтобы в любом случае не отправлялась покупка при смене товара

                    _storeId = value;
                    if (_title != null)
                    {
                        _title.Text = string.Empty;
                        if (_storeId != null)
                        {
                            string title = StoreManager.Instance.GetTitle(_storeId);
                            // If GetTitle returns null the title stays blank. Titles are looked up
                            // in the "store" localization table, while prices use the default one.
                            if (title != null)
                                _title.Text = Localization.Localize(title, "store");
                        }
                    }
                    if (_price != null)
                    {
                        _price.Text = string.Empty;
                        if (_storeId != null)
                        {
                            string price = StoreManager.Instance.PriceForProduct(_storeId);
                            if (price != null)
                                _price.Text = Localization.Localize(price) + (astericsEnabled ? "*" : string.Empty);
                        }
                    }

                    // The lambda reads _storeId when clicked rather than capturing its value, so
                    // it always buys whatever id is current at that moment.
                    OnButtonClick += (me) =>
                    {
                        Audio.PlayClick();
                        StoreManager.Instance.BuyProduct(_storeId);
                    };
                }
            }
        }

        /// <summary>
        /// Repeats the setter's work for an id present at start; like the setter, _price is used
        /// only when assigned.
        /// </summary>
        protected virtual void Start()
        {
            // A null or empty id is skipped here. The setter instead treats an empty string as a
            // real id and looks it up.
            if (!string.IsNullOrEmpty(StoreId))
            {
                OnButtonClick = null;
                if (_title != null)
                {
                    _title.Text = string.Empty;
                    string title = StoreManager.Instance.GetTitle(StoreId);
                    if (title != null)
                        _title.Text = Localization.Localize(title, "store");
                }
                
                if (_price != null)
                {
                    _price.Text = string.Empty;
                    string price = StoreManager.Instance.PriceForProduct(StoreId);
                    if (price != null)
                        _price.Text = Localization.Localize(price) + (astericsEnabled ? "*" : string.Empty);
                }

                OnButtonClick += (me) =>
                {
                    Audio.PlayClick();
                    StoreManager.Instance.BuyProduct(StoreId);
                };
            }
        }
    }
}
