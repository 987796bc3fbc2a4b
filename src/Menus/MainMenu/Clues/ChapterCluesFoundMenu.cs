/*
 * Lists the clues found in one chapter as swipeable pages. Show opens the menu and rebuilds one
 * display per stage whose clue was found, and the header names the chapter and level of the
 * current page. Page changes come from the scroll snap's event, and Update turns touch or mouse
 * drags into next or previous page calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI.Extensions;
using TMPro;
using Sirenix.OdinInspector;
using Extensions;

namespace Menus.MainMenu.Clues
{
    public class ChapterCluesFoundMenu : Menu<ChapterCluesFoundMenu>
    {
        [SerializeField]
        private ChapterClueDisplay chapterClueDisplayPrefab = default;
        [SerializeField]
        private Transform cluesContainer = default;

        [Space]
        [SerializeField]
        private TextMeshProUGUI chapterIndexText = default;
        [SerializeField]
        private HorizontalScrollSnap scrollController = default;

        [Space]
        [SerializeField]
        private GameObject noCluesGO = default;
        [SerializeField]
        private GameObject hasCluesGO = default;

        private Setups.Stages.Chapter chapter;

        [ShowInInspector]
        [DisableInEditorMode]
        [InlineEditor(InlineEditorModes.GUIOnly)]
        private List<ChapterClueDisplay> clueDisplayList = new List<ChapterClueDisplay>();

        private Vector2 initPoint;

        /// <summary>
        /// Rebuilds from scratch each time so repeated opens don't stack displays. Only stages with
        /// a found clue get a display, each tagged with its stage index; for example, if only
        /// stages 0 and 2 have clues, page 1 shows Level 3.
        /// </summary>
        public void Contructor(Setups.Stages.Chapter chapter)
        {
            this.chapter = chapter;

            // Clear current displays
            cluesContainer.RemoveChildren();
            clueDisplayList.Clear();

            for (int i = 0; i < chapter.stages.Length; i++)
            {
                Setups.Stages.Stage stage = chapter.stages[i];

                // Ignore stages without clues
                if (!stage.scoreData.clueFound)
                {
                    continue;
                }

                // Spawn display
                ChapterClueDisplay clueDisplay = Instantiate(chapterClueDisplayPrefab, cluesContainer, false);
                clueDisplay.Contructor(stage.clueFile, i);

                // Add to list
                clueDisplayList.Add(clueDisplay);
            }

            // The header is set for the first page only when a display exists, since OnPageChanged
            // indexes the list.
            if (clueDisplayList.Count > 0)
            {
                OnPageChanged(0);
            }
        }

        void Start()
        {
            scrollController.OnSelectionPageChangedEvent.AddListener(OnPageChanged);
        }

        void Update()
        {
            // Touch input takes priority; the mouse is read only when no finger is down.
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);

                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        initPoint = touch.position;
                        break;
                    case TouchPhase.Ended:
                        CalculateSwipe(initPoint, touch.position);
                        break;
                }
            }
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    initPoint = Input.mousePosition;
                }
                if (Input.GetMouseButtonUp(0))
                {
                    CalculateSwipe(initPoint, Input.mousePosition);
                }
            }
        }

        void CalculateSwipe(Vector2 init, Vector2 end)
        {
            Vector2 subtraction = init - end;

            // Drags of 20 pixels or less are treated as taps and ignored.
            if (subtraction.magnitude <= 20)
            {
                return;
            }

            // init minus end has a positive x when the pointer moved left; for example, 300 to 200
            // gives 100, which advances to the next page.
            if (subtraction.x > 0)
            {
                scrollController.NextScreen();
            }
            else
            {
                scrollController.PreviousScreen();
            }
        }

        void OnPageChanged(int i)
        {
            // Assumes the scroll pages are in clueDisplayList order, which follows the chapter's
            // stage order.
            chapterIndexText.text = $"Chapt {chapter.index + 1} / Level {clueDisplayList[i].stageIndex + 1}";
        }

        //--------------
        // STATIC
        //--------------

        public static void Show(Setups.Stages.Chapter chapter)
        {
            Menu<ChapterCluesFoundMenu>.Open();
            instance.Contructor(chapter);
        }
    }
}
