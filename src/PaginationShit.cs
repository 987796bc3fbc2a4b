using UnityEngine;
using UnityEngine.UI;

namespace DefaultNamespace
{
    /// <summary>
    /// A page dot: lit for the page shown, dimmed for the others.
    /// </summary>
    public class PaginationShit : MonoBehaviour
    {
        [SerializeField] private Image image;

        private bool m_isOn;

        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                m_isOn = value;

                var color = image.color;
                color.a = value ? 1f : 0.3f;
                image.color = color;
            }
        }
    }
}
