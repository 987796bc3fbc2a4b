/*
 * Registers the game-wide services with Zenject. The stage list and audio prefab are assigned on
 * this asset. The store, inventory and ads manager come from Dependency factory calls. Each
 * binding is a single shared instance. NonLazy bindings are created when the container is built
 * rather than on first request.
 */
using AudioSystem;

using Setups.Stages;

using SimpleJSON;

using Stores;

using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "GlobalContext", menuName = "Installers/GlobalContext")]
public class GlobalContext : ScriptableObjectInstaller<GlobalContext> {
    [SerializeField] private AudioSystem.AudioManager audioSystem;
    [SerializeField] private AllStages      allStages;

    public override void InstallBindings() {
        this.Container.Bind<AllStages>().FromInstance(this.allStages).AsSingle();

        // FromMethod defers the Dependency call until the first resolve, except where NonLazy
        // forces it.
        this.Container.Bind<IStore>().FromMethod(_ => Dependency.GetStore()).AsSingle();
        this.Container.Bind<Inventory>().FromMethod(_ => Dependency.GetInventory()).AsSingle();
        this.Container.Bind<IAdsManager>().FromMethod(_ => Dependency.GetAdsManager()).AsSingle().NonLazy();

        this.Container.Bind<SdkIntegration.TenjinIntegration>().FromNew().AsSingle().NonLazy();

        // BindInterfacesAndSelfTo also exposes the class through every interface it implements, so
        // it can be resolved under any of them.
        this.Container.BindInterfacesAndSelfTo<Entities.GenericModules.InputModule.InputSystem>().FromNew().AsSingle();

        this.Container.BindInterfacesAndSelfTo<Entities.GenericModules.InputModule.SwypeSystem>().FromNew().AsSingle();
        // A new instance of the audio prefab is created, and its AudioManager component is what
        // gets bound.
        this.Container.Bind<AudioSystem.AudioManager>().FromComponentInNewPrefab(this.audioSystem).AsSingle();
        // Its Inventory constructor argument is supplied from the Inventory binding above.
        this.Container.Bind<DailyRewardSystem>().FromNew().AsSingle();
        this.Container.Bind<FacebookLogin>().FromNew().AsSingle().NonLazy();
        this.Container.BindInterfacesAndSelfTo<BackgroundMusicSystem>().FromNew().AsSingle().NonLazy();
    }
}
