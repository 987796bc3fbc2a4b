/*
 * Shows a single clue's image, title and body, and remembers which stage of its chapter the clue
 * came from.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

namespace Menus.MainMenu.Clues
{
    public class ChapterClueDisplay : MonoBehaviour
    {
        [SerializeField]
        private Image image = default;
        [SerializeField]
        private TextMeshProUGUI titleText = default;
        [SerializeField]
        private Text bodyText = default;

        [ReadOnly]
        [ShowInInspector]
        [HideInEditorMode]
        public ClueFile clueFile { get; private set; }
        public int stageIndex { get; private set; }

        /// <summary>
        /// Must be called after instantiation; it stores the clue and zero-based stage index, then
        /// fills the UI from the clue.
        /// </summary>
        public void Contructor(ClueFile clueFile, int stageIndex)
        {
            this.clueFile = clueFile;
            this.stageIndex = stageIndex;

            SetClue(clueFile);
        }

        private void SetClue(ClueFile clue)
        {
            image.sprite = clue.image;
            titleText.text = clue.titleText;
            bodyText.text = clue.bodyText;
        }
    }
}
