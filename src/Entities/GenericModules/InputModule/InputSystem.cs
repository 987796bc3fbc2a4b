namespace Entities.GenericModules.InputModule
{
    /// <summary>
    /// Bound by GlobalContext; nothing uses it.
    /// </summary>
    public class InputSystem
    {
    }
}
