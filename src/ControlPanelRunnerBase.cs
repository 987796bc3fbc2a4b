/*
 * Base for actions a control panel triggers through Run.
 */
using UnityEngine;

public abstract class ControlPanelRunnerBase : MonoBehaviour {
    public abstract void Run();
}
