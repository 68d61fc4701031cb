using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// The rating prompt is offered until it has been answered once; the answer is kept in the
    /// settings.
    /// </summary>
    public class RateCenter
    {
        const string ResultKey = "RateResult";

        public bool AvailableToShow(string place)
        {
            return PlayerPrefs.GetInt(ResultKey, -1) < 0;
        }

        internal void SetResult(int stars)
        {
            PlayerPrefs.SetInt(ResultKey, stars);
            Debug.Log("Rated " + stars + " stars");
        }
    }
}
