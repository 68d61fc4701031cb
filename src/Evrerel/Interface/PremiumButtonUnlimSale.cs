/*
 * Extends the product button with a crossed-out reference price taken from a second product, a
 * discount label and a star marker. The CrossStoreId setter refreshes only the crossed price.
 * Start first runs the base setup, then fills the crossed price and builds the discount text from
 * the two prices. That text decides whether the star is shown and is written with a leading minus.
 * The discount and star are computed only in Start, so a later CrossStoreId change does not update
 * them.
 */
namespace Evrerel.Interface
{
    using UnityEngine;

    public class PremiumButtonUnlimSale : PremiumButton
    {
        protected string _crossStoreId;
        [SerializeField] protected SpriteText _priceCross;
        [SerializeField] protected SpriteText _discount;
        [SerializeField] protected Control _star;

        public string CrossStoreId
        {
            get { return _crossStoreId; }
            set
            {
                if (value != _crossStoreId)
                {
                    _crossStoreId = value;
                    if (_priceCross != null)
                    {
                        _priceCross.Text = string.Empty;

                        string price = StoreManager.Instance.PriceForProduct(_crossStoreId);
                        if (price != null)
                            _priceCross.Text = Localization.Localize(price);
                    }
                }
            }
        }

        protected override void Start()
        {
            // Runs first so the title, the main price and the purchase handler are in place before
            // the sale parts are added.
            base.Start();
            if (!string.IsNullOrEmpty(CrossStoreId))
            {
                if (_priceCross != null)
                    _priceCross.Text = string.Empty;
                
                // This reads the field directly. It holds the same value as the CrossStoreId that
                // was checked above.
                string priceCross = StoreManager.Instance.PriceForProduct(_crossStoreId);
                if (priceCross != null && _priceCross != null)
                    _priceCross.Text = Localization.Localize(priceCross);

                string price = StoreManager.Instance.PriceForProduct(StoreId);

                // The crossed (reference) price is passed first and the current product's price
                // second.
                string discount = StoreUtils.GetDiscountString(priceCross, price);

                // The star is shown only when a non-empty discount string came back.
                if (_star != null)
                {
                    if (string.IsNullOrEmpty(discount))
                        _star.SetActive(false);
                    else
                        _star.SetActive(true);
                }

                // This does not depend on the star check. An empty or null discount leaves just
                // "-" in the label.
                if (_discount != null)
                    _discount.Text = "-" + discount;
            }
        }
    }
}
