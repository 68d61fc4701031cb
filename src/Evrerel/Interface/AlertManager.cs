using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Takes the answers of the prompts shown to the user; RateCenter decides when the rating
    /// prompt may be shown.
    /// </summary>
    public class AlertManager : MonoBehaviour
    {
        RateCenter rateCenter;

        public RateCenter RateCenter
        {
            get { return rateCenter ?? (rateCenter = new RateCenter()); }
        }

        /// <summary>
        /// The number of stars given in the rating prompt; 0 when it was closed.
        /// </summary>
        public void RateResultWithValue(int value)
        {
            RateCenter.SetResult(value);
        }
    }
}
