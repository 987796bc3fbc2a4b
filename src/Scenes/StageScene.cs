using System.Linq;
using AudioSystem;
using AudioSystem.Environment;
using AudioSystem.Ground;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Scenes.Compose;

namespace Scenes
{
    /// <summary>
    /// The one placeholder layout that every stage (builds 3–18) is built from. Tiles one unit apart, x to the
    /// right, z up the screen; arrows give where a zombie faces.
    /// <code>
    /// z=5  .    .     .    Z3^   .      EXIT  .     .    .      .
    /// z=4  .    Z1^   .    Z2^   .      PROXY DOOR  .    .      Z5&lt;
    /// z=3  .    .     .    .     BOX    .     .     .    .      Z4&lt;
    /// z=2  .    .     .    .     .      .     .     .    .      Z6v
    /// z=1  .  | .     .    .     .      .     .     .    .      .
    /// z=0  P    coin  clue life  bullet brick pistol .    PANEL  GAS
    ///      x=0  1     2    3     4      5     6     7    8      9
    /// </code>
    /// P the player facing up; | a wall between (0,1) and (1,1); grass under coin and clue, metal under life and
    /// bullet; wind sounds when the player enters (0..2, 2). Z1 is stabbed from behind (from (1,3)); Z2 then Z3 are
    /// the two targets of one path up column 3; Z4 patrols row 3 (move 2, turn and sleep, move 2, turn) where the
    /// box can block it; Z5 waits for the door (or its proxy) and then steps once; Z6 walks into the gas trap that
    /// the panel switches off, and starts dead on later plays once gas has killed. The exit walks out to (5,6).
    /// </summary>
    public static class StageScene
    {
        static RuntimeAnimatorController zombieController;

        public static void Build()
        {
            var buildIndex = SceneManager.GetActiveScene().buildIndex;
            var stage = BuildScenes.allStages.chapters.SelectMany(c => c.stages).First(s => s.buildIndex == buildIndex);
            var installer = Obj("StageInstaller").AddComponent<StageInstaller>();
            var canvas = MenuScenes.Common(installer);
            var camera = Camera.main ?? Object.FindObjectsOfType<Camera>().First();
            camera.transform.position = new Vector3(4.5f, 12, -3);
            camera.transform.eulerAngles = new Vector3(60, 0, 0);
            var limiter = Obj("CameraLimiter", null, 4.5f, 0, -2.5f);
            limiter.layer = 2;
            limiter.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
            camera.gameObject.AddComponent<CameraController>().With("camLimiter", limiter.GetComponent<BoxCollider>())
                .With("panoramaPos", new Vector3(4.5f, 20, -6));
            Obj("GameManager").AddComponent<GameManager>();

            for (var x = 0; x < 10; x++)
                for (var z = 0; z < 6; z++)
                    Tile(x, z);
            Box(Obj("Wall", null, 0.5f, 0.5f, 1), new Vector3(0.1f, 1, 1), 10);
            Box(Obj("Grass", null, 1.5f, -0.01f, 0), new Vector3(2, 0, 1), 15).AddComponent<GroundSound>().soundType = GroundSoundType.Grass;
            Box(Obj("Metal", null, 3.5f, -0.01f, 0), new Vector3(2, 0, 1), 15).AddComponent<GroundSound>().soundType = GroundSoundType.Metal;

            Player();
            Pickup(Collectable.RewardType.Money, 1, buildIndex);
            Pickup(Collectable.RewardType.Clue, 2, buildIndex).With("clueFile", stage.clueFile);
            Pickup(Collectable.RewardType.Life, 3, buildIndex);
            Pickup(Collectable.RewardType.Bullet, 4, buildIndex);
            Entity<Brick>("Brick", 5, 0);
            Entity<CollectPistolTrigger>("Pistol", 6, 0)
                .With("dialogs", new[] { "A pistol! It has three bullets.", "Press the pistol button, then a zombie, to shoot." })
                .With("dummyPistolPrefab", PrefabObj("dummy pistol"));
            Entity<BoxDraggable>("Box", 4, 3);
            var door = Entity<Door>("Door", 6, 4).With("targetAngle", 90f);
            Entity<InteractableProxy>("DoorProxy", 5, 4).With("targetObject", door);

            var gas = Box(Obj("GasTrap", null, 9, 0.5f, 0), new Vector3(0.8f, 1, 0.8f), 0);
            gas.AddComponent<KillOnEnter>();
            gas.GetComponent<BoxCollider>().isTrigger = true;
            Panel(8, 0, camera, gas.GetComponent<BoxCollider>());

            Zombie("Z1", 1, 4, 0);
            Zombie("Z2", 3, 4, 0);
            Zombie("Z3", 3, 5, 0);
            Zombie("Z4", 9, 3, 270, Loop(Move(2)), Loop(Turn(180), Sleep(0.5f)), Loop(Move(2)), Loop(Turn(180)));
            Zombie("Z5", 9, 4, 270, Loop(Move(1))).With("waitForTrigger", true).With("triggerObject", door);
            Zombie("Z6", 9, 2, 180, Loop(Move(2)), Loop(Turn(180)), Loop(Move(2)), Loop(Turn(180)))
                .With("disableAfterEvent", global::Zombie.EventType.StartDeadByGas);

            var exit = Box(Obj("Exit", null, 5, 0, 5), new Vector3(0.8f, 1, 0.8f), 0).Add<EndStageTrigger>();
            exit.GetComponent<BoxCollider>().isTrigger = true;
            exit.GetComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
            exit.Get<Transform>("exitPos").localPosition = new Vector3(0, 0, 1);

            var groans = Obj("ZombieGroans").AddComponent<EnvironmentSound>();
            groans.triggers = new Trigger[] { new TimeTrigger { min = 4, max = 8 } };
            groans.condition = new ZombieCondition { hasZombieAlive = true };
            groans.audioGroup = Group("zombie groan");
            // Above the tiles' entity detectors (up to 1), where a walker's collider (up to 2) reaches.
            var wind = Box(Obj("WindVolume", null, 1, 1.6f, 2), new Vector3(3, 1, 1), 2);
            wind.GetComponent<BoxCollider>().isTrigger = true;
            var windSound = wind.AddComponent<EnvironmentSound>();
            windSound.triggers = new Trigger[] { new ColliderTrigger { collider = wind.GetComponent<BoxCollider>() } };
            windSound.audioGroup = Group("wind");

            var ui = Obj("InGameUI", canvas).Add<InGameUI>().With("brickPrefab", PrefabObj("brick"));
            ui.usePistolButton.transform.position = new Vector3(1800, 120);
            ui.Get<Button>("useBrickButton").transform.position = new Vector3(1650, 120);
            ui.togglePanoramaModeButton.transform.position = new Vector3(120, 120);
        }

        static GameObject Box(GameObject go, Vector3 size, int layer)
        {
            go.layer = layer;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        static void Tile(int x, int z)
        {
            var tile = Box(Obj($"Tile {x},{z}", null, x, 0, z), new Vector3(1, 0.1f, 1), 9).Add<Tile>();
            tile.GetComponent<BoxCollider>().center = new Vector3(0, -0.05f, 0);
            var detector = Box(Obj("EntityDetector", tile.transform), new Vector3(0.8f, 1, 0.8f), 2);
            detector.GetComponent<BoxCollider>().isTrigger = true;
            detector.GetComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
            tile.With("entityDetector", detector.AddComponent<EntityDetector>()).With("animator", tile.gameObject.AddComponent<Animator>());
            tile.Child("outline").SetActive(false);
        }

        /// <summary>An interactable on a tile: its box collider, its parts named after its fields, its outline off.</summary>
        static T Entity<T>(string name, int x, int z) where T : Entity
        {
            var entity = Box(Obj(name, null, x, 0, z), Vector3.one * 0.8f, 0).Add<T>();
            entity.GetComponent<BoxCollider>().center = new Vector3(0, 0.4f, 0);
            entity.Child("outline").SetActive(false);
            return entity;
        }

        static Collectable Pickup(Collectable.RewardType type, int x, int buildIndex) =>
            Entity<Collectable>(type.ToString(), x, 0)
                .With("id", $"stage {buildIndex} {type}").With("rewardType", type).With("m_canJoinTile", true);

        static void Panel(int x, int z, Camera mainCamera, Collider killCollider)
        {
            var panel = Entity<PainelIndustria>("Panel", x, z);
            var cutscene = Obj("CutsceneCamera", panel.transform, 0, 4, -3);
            cutscene.AddComponent<Camera>();
            cutscene.SetActive(false);
            var lever = Obj("lever", panel.transform).AddComponent<Animation>();
            lever.AddClip(AnimClip("alavanca", 1.5f), "alavanca");
            lever.clip = lever.GetClips()[0];
            var machine = Obj("machine", panel.transform).AddComponent<ControlPanelLegacyAnimation>();
            var machineAnimation = machine.gameObject.AddComponent<Animation>();
            machineAnimation.clip = AnimClip("machine off", 1);
            machineAnimation.AddClip(machineAnimation.clip, "machine off");
            machine.With("anim", machineAnimation).With("disableGameObject", Obj("steam", panel.transform));
            panel.With("cutsceneCamera", cutscene.GetComponent<Camera>()).With("mainCamera", mainCamera)
                .With("alavancaAnim", lever).With("otherAnim", machine)
                .With("particles", new[] { Obj("vapor", panel.transform).AddComponent<ParticleSystem>() })
                .With("killCollider", killCollider);
        }

        /// <summary>A human's parts: its collider from the ground to two units up, its head and its animator.</summary>
        static Animator Human(Human human, int layer)
        {
            human.gameObject.layer = layer;
            var collider = human.gameObject.AddComponent<BoxCollider>();
            collider.center = new Vector3(0, 1, 0);
            collider.size = new Vector3(0.5f, 2, 0.5f);
            human.bodyParts.head = Obj("head", human.transform, 0, 1.7f).transform;
            human.Child("outline").SetActive(false);
            return human.gameObject.AddComponent<Animator>();
        }

        static void Player()
        {
            var player = Obj("Player").Add<Player>();
            var controller = Controller("Player", "is_dead", "is_walking", "box_is_moving");
            // The combo stab ends on the zombie's tile.
            controller.motions.Add(new RootMotion { trigger = "on_attack", condition = "attack_type", value = 1, move = Vector3.forward });
            Human(player, 8).runtimeAnimatorController = controller;
            player.gameObject.AddComponent<CommandsFromAnimation>();
            foreach (var hand in new[] { "smokingPipe", "stone", "bottle", "flask", "knife", "pistol", "pistolSplash", "bandage" })
                player.Child(hand).SetActive(false);
            player.Get<AudioSource>("dieClip").clip = Clip("player dies", 2);
            player.With("waypointMask", (LayerMask)LayerMask.GetMask("Tile"))
                .With("defaultWalkSound", GroupAsset("step")).With("grassWalkSound", GroupAsset("step on grass"))
                .With("metalWalkSound", GroupAsset("step on metal"))
                .With("equipPistolClip", Group("equip pistol")).With("firePistolClip", Group("pistol shot"));
        }

        static ZombieLoop Loop(params ZombieAction[] actions) => new ZombieLoop { actions = actions };
        static ZombieAction Move(int tiles) => new ZombieAction { actionType = ZombieAction.ActionType.Move, tilesToMove = tiles };
        static ZombieAction Turn(float angle) => new ZombieAction { actionType = ZombieAction.ActionType.Turn, angleToTurn = angle };
        static ZombieAction Sleep(float seconds) => new ZombieAction { actionType = ZombieAction.ActionType.Sleep, sleepSeconds = seconds };

        static Zombie Zombie(string name, int x, int z, float yaw, params ZombieLoop[] brainLoop)
        {
            var zombie = Obj(name, null, x, 0, z).Add<Zombie>();
            zombie.transform.eulerAngles = new Vector3(0, yaw, 0);
            var animator = Human(zombie, 0);
            animator.applyRootMotion = true;
            animator.runtimeAnimatorController = zombieController ??= ZombieController();
            return zombie.With("brainLoop", brainLoop).With("walkSound", GroupAsset("zombie step"))
                .With("attackClip", Clip("zombie attack")).With("dieClip", Clip("zombie dies"));
        }

        /// <summary>A controller declaring the bool parameters that a turn's rewind sets back.</summary>
        static RuntimeAnimatorController Controller(string name, params string[] bools) => new RuntimeAnimatorController
        {
            name = name,
            parameters = bools.Select(b => new AnimatorControllerParameter { name = b, type = AnimatorControllerParameterType.Bool }).ToList()
        };

        /// <summary>The zombie's controller: its bools, and the root motion of its walks (one to three tiles) and turns.</summary>
        static RuntimeAnimatorController ZombieController()
        {
            var controller = Controller("Zombie", "isDead", "isStuned");
            for (var i = 0; i < 3; i++)
                controller.motions.Add(new RootMotion { trigger = "onWalk", condition = "walkIndex", value = i, move = Vector3.forward * (i + 1) });
            controller.motions.Add(new RootMotion { trigger = "onTurnLeft", turn = -90 });
            controller.motions.Add(new RootMotion { trigger = "onTurnRight", turn = 90 });
            controller.motions.Add(new RootMotion { trigger = "onTurn180", turn = 180 });
            return controller;
        }
    }
}
