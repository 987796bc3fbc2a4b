// Stand-in for Zenject: installers (MonoInstaller for scenes, ScriptableObjectInstaller for the project).
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container;

        public abstract void InstallBindings();

        internal void Install(DiContainer container)
        {
            // Install assigns Container here; Zenject injects the container into the installer
            // instead.
            Container = container;
            InstallBindings();
        }
    }

    public abstract class ScriptableObjectInstaller : ScriptableObject
    {
        protected DiContainer Container;

        public abstract void InstallBindings();

        internal void Install(DiContainer container)
        {
            Container = container;
            InstallBindings();
        }
    }

    public abstract class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller
        where TDerived : ScriptableObjectInstaller<TDerived> { }
}
