/*
 * Asset holding a clue's picture, title and body text, with editor-only presentation attributes.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;

using UnityEngine;

[CreateAssetMenu]
public class ClueFile : ScriptableObject {
    [InlineEditor(InlineEditorModes.LargePreview)]
    public Sprite image;
    [Multiline( 3)]
    public string titleText;
    [Multiline(15)]
    public string bodyText;
}
