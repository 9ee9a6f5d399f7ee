/*
 * Abstract base for news item views. The public Initialise stores the item before calling the
 * subclass's Initialise, so subclasses can already read NewsItem there; subclasses report
 * selection through OnNewsItemSelected and show progress with EnableLoadingSpinner.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    /// <summary>
    /// Base class for visual makeup of news item
    /// </summary>
    public abstract class NewsItemViewBase : MonoBehaviour
    {
        public NewsItem NewsItem { get; private set; }

        [SerializeField] private LoadingSpinnerView loadingSpinnerView;

        public delegate void NewsItemSelectedEventHandler(NewsItemViewBase source);
        public event NewsItemSelectedEventHandler NewsItemSelected;

        public void Initialise(NewsItem newsItem)
        {
            NewsItem = newsItem;
            Initialise();
        }

        protected abstract void Initialise();

        protected void OnNewsItemSelected()
        {
            // The null check skips raising the event when no handler is subscribed.
            if (NewsItemSelected != null)
            {
                NewsItemSelected (this);
            }
        }

        protected void EnableLoadingSpinner (bool enable)
        {
            loadingSpinnerView.gameObject.SetActive(enable);
        }
    }
}
