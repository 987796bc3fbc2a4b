/*
 * Defines the stage assets created from the Unity asset menu: a root list of chapters, each with a
 * title, index data, thumbnail and its stages, shown inline in the Odin inspector.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Setups.Stages
{
    [CreateAssetMenu(menuName = "Stages/All Stages")]
    public class AllStages : ScriptableObject
    {
        public Chapter[] chapters;
    }
    
    [CreateAssetMenu(menuName = "Stages/Chapter")]
    public class Chapter : ScriptableObject
    {
        public string title;
        public string indexName;
        public int index;
        [InlineEditor(InlineEditorModes.LargePreview)]
        public Sprite thumbnailImage;
        
        [InlineEditor(InlineEditorModes.GUIOnly)]
        public Stage[] stages;
    }
}
