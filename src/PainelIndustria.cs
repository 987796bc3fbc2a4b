/*
 * An industrial panel that a lever turns off once. Injection sets up two audio sources: a looping
 * hum that starts at once and a one-shot shutdown sound. Interaction turns the player to the
 * panel's tile, plays the lever animation, switches to the cutscene camera, fades the hum,
 * disables the kill collider and shine, runs the extra animation and stops particle emission after
 * 1.5 seconds. It switches back to the main camera once the lever clip has had time to finish, and
 * the observable completes then. The kill collider and particle state are saved per turn for
 * rewinds.
 */
using System;
using System.Collections;
using AudioSystem;
using DG.Tweening;
using Sirenix.Utilities;
using UniRx;
using UnityEngine;
using Zenject;

public class PainelIndustria : Interactable
{
    [SerializeField] GameObject             interactionIcon;
    [SerializeField] Camera                 cutsceneCamera;
    [SerializeField] Camera                 mainCamera;
    [Space]
    [SerializeField] Animation              alavancaAnim;
    [SerializeField] ControlPanelRunnerBase otherAnim;
    [Space]
    [SerializeField] ParticleSystem[] particles;
    [SerializeField] Collider         killCollider;
    [Space]
    [SerializeField] GameObject       brilhoGO;

    [Header("Audio")]
    public ScriptableAudioClip painelLoopClip;
    public ScriptableAudioClip painelDisabledClip;
    AudioManager       audioSystem;
    Player             player;
    AudioSource        painelLoopAudioSource;
    AudioSource        painelDisabledAudioSource;

    public override bool canJoinTile => false;


    [Inject]
    public void Constructor(AudioManager audioSystem, Player player)
    {
        this.audioSystem = audioSystem;
        this.player      = player;

        // The sources are added in the injection method, so the hum starts playing as soon as the
        // object is injected, before Start.
        painelLoopAudioSource = gameObject.AddComponent<AudioSource>();
        // A clip assigned in the inspector takes priority; otherwise the audio manager supplies
        // one by name.
        if (painelLoopClip != null)
        {
            painelLoopAudioSource.clip = painelLoopClip;
        }
        else
        {
            painelLoopAudioSource.clip = audioSystem.GetAudioClip("painel loop");;
        }
        painelLoopAudioSource.loop = true;
        painelLoopAudioSource.Play();
        
        painelDisabledAudioSource = gameObject.AddComponent<AudioSource>();
        painelDisabledAudioSource.loop = false;
        painelDisabledAudioSource.playOnAwake = false;
        if (painelDisabledClip != null)
        {
            painelDisabledAudioSource.clip = painelDisabledClip;
        }
        else
        {
            painelDisabledAudioSource.clip = audioSystem.GetAudioClip("painel desligando");;
        }
    }

    protected override void Start()
    {
        base.Start();
        ShowInteractIcon(false);
    }


    protected override void Reset()
    {
        base.Reset();
        mainCamera = Camera.main;
    }

    public override IObservable<Unit> InteractObservable()
    {
        // No alreadyInteracted check is made here; ShowInteractIcon uses the flag to keep the icon
        // hidden after use.
        return Observable.Create<Unit>(observer =>
        {
            ShowInteractIcon(false);

            alreadyInteracted = true;
            player.LookAtAnimated(GetTile().position);

            // Player animation
            player.anim.SetTrigger(Player.AnimKeys.onInteract);
            player.anim.SetInteger(Player.AnimKeys.interactionType, (int)Player.AnimKeys.InteractionType.Lever);

            // Audio
            audioSystem.Play("desligar painel industria");
            
            // Toggle main camera with cutscene camera
            ToggleToCutsceneCamera();


            painelDisabledAudioSource.Play();
            // Fades the hum's volume to zero over one second; the source keeps playing silently.
            painelLoopAudioSource.DOFade(0f, 1f);

            // Lever animation
            if (alavancaAnim != null)
                alavancaAnim.Play();

            // Kill trigger
            if (killCollider != null)
                killCollider.enabled = false;

            // Descartar brilho de relíquia
            if (brilhoGO != null) brilhoGO.SetActive(false);

            if (otherAnim != null) otherAnim.Run();

            // Vapor Particle
            if (particles.Length > 0)
                Observable.Timer(TimeSpan.FromSeconds(1.5f))
                    // Wait until lever reach the maximum inclination
                    .Subscribe(_ =>
                    {
                        particles.ForEach(p => p.enableEmission = false);
                    });

            
            // Back to main camera
            Observable
                .Timer(TimeSpan.FromSeconds(alavancaAnim.TrueNull() ? 2f : alavancaAnim.GetClips()[0].length)) // Wait until player pull the lever
                .AsUnitObservable()
                .Do(_ => ToggleToMainCamera())
                .Subscribe(observer);

            return Disposable.Empty;
        });
    }
    



    public override void ShowInteractIcon(bool state)
    {
        // Once the panel has been used, the icon stays hidden even when asked to show.
        if (!alreadyInteracted)
            interactionIcon.SetActive(state);
    }

    void ToggleToMainCamera()
    {
        mainCamera.enabled = true;
        cutsceneCamera.gameObject.SetActive(false);
    }
    void ToggleToCutsceneCamera()
    {
        mainCamera.enabled = false;
        cutsceneCamera.gameObject.SetActive(true);
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);

        // Keys are written only when their objects exist, and OnRewindTurn reads them under the
        // same checks.
        if (killCollider)
            hashtable["killCollider"] = killCollider.enabled;

        if (particles.Length > 0)
            hashtable["particles"] = particles[0].enableEmission;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        // Cameras and audio are not restored here, only the collider and emission state.
        if (killCollider != null)
            killCollider.enabled = (bool)hashtable["killCollider"];

        if (particles.Length > 0)
        {
            var newState = (bool)hashtable["particles"];
            foreach (var p in particles)
                p.enableEmission = newState;
        }
    }
}
