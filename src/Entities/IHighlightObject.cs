/// <summary>
/// An object outlined while the camera is in panorama mode.
/// </summary>
public interface IHighlightObject
{
    void SetOutline(bool state);
}
