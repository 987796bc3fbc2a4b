// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): HorizontalScrollSnap, paging over its content's children.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        [Serializable]
        public class SelectionPageChangedEvent : UnityEvent<int> { }

        /// <summary>The container whose children are the pages.</summary>
        public Transform content;

        /// <summary>Raised with the new page index.</summary>
        public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();

        public int CurrentPage { get; private set; }

        public void NextScreen()
        {
            if (CurrentPage < content.childCount - 1) ChangePage(CurrentPage + 1);
        }

        public void PreviousScreen()
        {
            if (CurrentPage > 0) ChangePage(CurrentPage - 1);
        }

        private void ChangePage(int page)
        {
            CurrentPage = page;
            OnSelectionPageChangedEvent.Invoke(page);
        }
    }
}
