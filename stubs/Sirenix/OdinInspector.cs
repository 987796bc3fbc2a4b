// Stand-in for Odin Inspector (Sirenix.OdinInspector): the inspector attributes used, as plain markers, and SerializedMonoBehaviour.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes { Small }

    public enum InlineEditorModes { GUIOnly, LargePreview }

    /// <summary>
    /// Only a plain MonoBehaviour here: the fields Odin's version serializes beyond Unity's own,
    /// such as dictionaries, are not saved.
    /// </summary>
    public class SerializedMonoBehaviour : MonoBehaviour { }

    /// <summary>
    /// Empty here, with no Add, unlike Odin's ValueDropdownList, which is a list of named dropdown
    /// values.
    /// </summary>
    public class ValueDropdownList<T> { }

    public class AssetListAttribute : Attribute { }

    public class BoxGroupAttribute : Attribute
    {
        public BoxGroupAttribute(string group) { }
    }

    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute() { }
        public ButtonAttribute(ButtonSizes size) { }
        public ButtonAttribute(string name, ButtonSizes size) { }
    }

    public class ButtonGroupAttribute : Attribute
    {
        public ButtonGroupAttribute() { }
        public ButtonGroupAttribute(string group) { }
    }

    public class DisableIfAttribute : Attribute
    {
        public DisableIfAttribute(string condition) { }
    }

    public class DisableInEditorModeAttribute : Attribute { }

    public class DisplayAsStringAttribute : Attribute { }

    public class DrawWithUnityAttribute : Attribute { }

    public class FoldoutGroupAttribute : Attribute
    {
        public FoldoutGroupAttribute(string group) { }
    }

    public class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string condition, bool animate = true) { }
    }

    public class HideInEditorModeAttribute : Attribute { }

    public class InlineEditorAttribute : Attribute
    {
        public InlineEditorAttribute(InlineEditorModes mode) { }
    }

    public class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text) { }
    }

    public class ListDrawerSettingsAttribute : Attribute
    {
        public bool Expanded { get; set; }
    }

    public class MinMaxSliderAttribute : Attribute
    {
        public MinMaxSliderAttribute(float min, float max, bool showFields) { }
    }

    public class MinValueAttribute : Attribute
    {
        public MinValueAttribute(double min) { }
    }

    public class OnValueChangedAttribute : Attribute
    {
        public OnValueChangedAttribute(string method) { }
    }

    public class ReadOnlyAttribute : Attribute { }

    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition, bool animate = true) { }
    }

    public class ShowInInspectorAttribute : Attribute { }

    public class SuffixLabelAttribute : Attribute
    {
        public SuffixLabelAttribute(string label) { }
    }

    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title) { }
    }

    public class ValidateInputAttribute : Attribute
    {
        public ValidateInputAttribute(string condition, string message) { }
    }

    public class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string values) { }
    }
}
