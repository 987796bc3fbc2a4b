using UnityEngine;
using Zenject;

/// <summary>
/// The stage scene's bindings: its Player and main Camera, a new TemporaryInventory for the stage,
/// and the follow and cinematic modules of the CameraController.
/// </summary>
public class StageInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        Container.Bind<Player>().FromMethod(_ => FindObjectOfType<Player>()).AsSingle();
        Container.Bind<Camera>().FromMethod(_ => Camera.main).AsSingle();
        Container.Bind<TemporaryInventory>().AsSingle();
        Container.Bind<FollowModule>().FromMethod(_ => FindObjectOfType<CameraController>().GetModule<FollowModule>()).AsSingle();
        Container.Bind<CinematicModule>().FromMethod(_ => FindObjectOfType<CameraController>().GetModule<CinematicModule>()).AsSingle();
    }
}
