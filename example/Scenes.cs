// The scenes as Unity would load them from files: objects, components and serialized references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Elbevo.Boot;
using Elbevo.DALVAREX.common.Scripts;
using Elbevo.Game;
using Elbevo.Game.Gameplay;
using Elbevo.Game.Gameplay.Buddy;
using Elbevo.Game.Utils;
using Elbevo.Networking;
using Elbevo.Services;
using Elbevo.UI.Screens;
using Elbevo.WelriRia.packs.WebDemoAssets.scripts;
using Elbevo.WelriRia.scripts;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Button = UnityEngine.UI.Button;

namespace Elbevo.Example
{
    /// <summary>
    /// Each scene is a method that builds its objects in code, and SceneManager calls it by name on
    /// load. Set fills the non-public fields a scene file would normally supply.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// These names must match the ones given to LoadScene, such as the default "Boot".
        /// </summary>
        public static void Register()
        {
            SceneManager.RegisterScene("Boot", Boot);
            SceneManager.RegisterScene("MainMenu", MainMenu);
            SceneManager.RegisterScene("GameScene", GameScene);
            SceneManager.RegisterScene("Effects", Effects);
        }

        private static void Boot()
        {
            // The player is built as a prefab, outside the scene. PlayerInputManager creates
            // players from it as devices join.
            var player = Prefab.Create("Player");
            var playerInput = player.AddComponent<PlayerInput>();
            // Actions come from the .inputactions JSON under the program folder. A missing file
            // throws from File.ReadAllText during the load.
            playerInput.actions = InputActionAsset.FromJson(File.ReadAllText(Asset("Game/Input/PlayerControls.inputactions")));

            var boot = new GameObject("Bootstrap");
            var inputManager = boot.AddComponent<PlayerInputManager>();
            inputManager.playerPrefab = player;
            var audioPlayer = boot.AddComponent<AudioPlayer>();
            // AudioPlayer gets exactly four sources, each on its own child named SfxSource0 to
            // SfxSource3.
            var sources = new AudioSource[4];
            for (var i = 0; i < sources.Length; i++)
            {
                sources[i] = Child(boot, "SfxSource" + i).AddComponent<AudioSource>();
            }

            Set(audioPlayer, "sfxSources", sources);
            // Bootstrap is added after the components it references exist, and its fields are
            // filled within the same method.
            var bootstrap = boot.AddComponent<Bootstrap>();
            Set(bootstrap, "playerInputManager", inputManager);
            Set(bootstrap, "audioPlayer", audioPlayer);
            new GameObject("MainThreadDispatcher").AddComponent<UnityMainThreadDispatcher>();
        }

        private static void MainMenu()
        {
            var document = new GameObject("UIDocument");
            // The uxml tree is assigned before ScreenManager is added next to it on the same
            // object.
            document.AddComponent<UIDocument>().visualTreeAsset = VisualTreeAsset.Load(Asset("UI/Screens/MainMenu.uxml"));
            var screenManager = document.AddComponent<ScreenManager>();
            // The prompt starts inactive, so Screen.Show does not list it until something
            // activates it.
            var inputText = new GameObject("inputText").AddComponent<TextMeshProUGUI>();
            inputText.text = "Press a button";
            inputText.gameObject.SetActive(false);
            var uiManager = new GameObject("UIManager").AddComponent<UIManager>();
            Set(uiManager, "screenManager", screenManager);
            Set(uiManager, "inputText", inputText);
        }

        private static void GameScene()
        {
            new GameObject("EnsureBootLoaded").AddComponent<EnsureBootLoaded>();
            new GameObject("MatchData").AddComponent<MatchData>();

            // The pool gets one prefab per pooled kind. Each helper builds its prefab outside the
            // scene and wires that prefab's own references.
            var pool = new GameObject("ObjectPool").AddComponent<ObjectPool>();
            Set(pool, "baseManager", BasePrefab());
            Set(pool, "buddyController", BuddyPrefab());
            Set(pool, "boxScript", BoxPrefab());
            Set(pool, "itemPrefab", Viewed<Item>("Item"));
            Set(pool, "projectile", ProjectilePrefab());
            // HitScan is the only pooled prefab built with no children.
            Set(pool, "hitScan", Prefab.Create("HitScan").AddComponent<HitScanScript>());
            Set(pool, "vehicle", VehiclePrefab());

            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            var cameras = new GameObject("CameraManager");
            // NearCam starts disabled, which leaves FarCam as the only enabled Cinemachine camera
            // at first.
            var farCam = Child(cameras, "FarCam").AddComponent<CinemachineCamera>();
            var nearCam = Child(cameras, "NearCam").AddComponent<CinemachineCamera>();
            nearCam.enabled = false;
            var cameraManager = cameras.AddComponent<CameraManager>();
            Set(cameraManager, "farCam", farCam);
            Set(cameraManager, "nearCam", nearCam);

            var map = new GameObject("Map");
            var mapRenderer = map.AddComponent<MapRenderer>();
            // MeshRenderer and MeshFilter sit on the same Map object as MapRenderer.
            Set(mapRenderer, "meshRenderer", map.AddComponent<MeshRenderer>());
            Set(mapRenderer, "meshFilter", map.AddComponent<MeshFilter>());
            var worldRenderer = new GameObject("WorldRenderer").AddComponent<WorldRenderer>();
            Set(worldRenderer, "mapRenderer", mapRenderer);

            var canvas = new GameObject("Canvas");
            // HUD controls are children of Canvas, and Screen finds them by these GameObject
            // names, as in "click startButton".
            var ipPort = Child(canvas, "ipPort").AddComponent<TMP_InputField>();
            var startButton = Child(canvas, "startButton").AddComponent<Button>();
            var connectButton = Child(canvas, "connectButton").AddComponent<Button>();
            var pickDeviceText = Child(canvas, "pickDeviceText");
            pickDeviceText.AddComponent<TextMeshProUGUI>().text = "Press a button on your device";
            var localGameButton = Child(canvas, "localGameButton").AddComponent<Button>();
            // These three start inactive, so Screen.Click and Screen.Type cannot find them until
            // something activates them. pickDeviceText and localGameButton stay active.
            ipPort.gameObject.SetActive(false);
            startButton.gameObject.SetActive(false);
            connectButton.gameObject.SetActive(false);
            var hud = canvas.AddComponent<HUD>();
            Set(hud, "ipPort", ipPort);
            Set(hud, "startButton", startButton);
            Set(hud, "connectButton", connectButton);
            // pickDeviceText is passed as its GameObject, not as its TextMeshProUGUI.
            Set(hud, "pickDeviceText", pickDeviceText);

            var controller = new GameObject("GameSessionController").AddComponent<GameSessionController>();
            // vCam receives FarCam's GameObject, not the CinemachineCamera component.
            Set(controller, "vCam", farCam.gameObject);
            Set(controller, "cam", camera);
            Set(controller, "worldRenderer", worldRenderer);
            Set(controller, "hud", hud);
            // The listeners are added in code, so clicking startButton or localGameButton calls
            // the controller directly.
            startButton.onClick.AddListener(controller.StartGame);
            localGameButton.onClick.AddListener(controller.StartLocalGame);
        }

        private static void Effects()
        {
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            var cameraShake = camera.AddComponent<CameraShake>();
            camera.AddComponent<ECCameraShake>();
            // This Animator is the one the Shot's ECCameraShakeProjectile gets below.
            var shakeAnimator = camera.AddComponent<Animator>();

            var explosionSwitch = new GameObject("ExplosionSwitch").AddComponent<ExplosionSwitch>();
            explosionSwitch.cameraShake = cameraShake;
            var androidSwitch = new GameObject("ExplosionSwitchAndroid").AddComponent<ExplosionSwitchAndroid>();
            androidSwitch.cameraShake = cameraShake;
            // Each switch gets three effect children, for example ExplosionSwitchEffect0 to
            // ExplosionSwitchEffect2.
            foreach (var parent in new[] { explosionSwitch.gameObject, androidSwitch.gameObject })
            {
                for (var i = 0; i < 3; i++)
                {
                    var effect = Child(parent, parent.name + "Effect" + i);
                    effect.AddComponent<ECCameraShakeCaller>();
                    effect.AddComponent<Rotator>().rotationSpeed = 90;
                }
            }

            new GameObject("Quit").AddComponent<Quit>();
            var shot = new GameObject("Shot");
            shot.AddComponent<ECCameraShakeProjectile>().CamerShakeAnimator = shakeAnimator;
            shot.AddComponent<ECdestroyMe>().deathtimer = 2;
            var shakeButton = new GameObject("shakeButton").AddComponent<Button>();
            // shakeButton is a root object with no Canvas parent, yet Screen.Click still finds it
            // while it is active.
            shakeButton.onClick.AddListener(shot.GetComponent<ECCameraShakeProjectile>().ShakeCamera);
        }

        private static BaseManager BasePrefab()
        {
            var prefab = Prefab.Create("Base");
            // The surface renderer is on a child part, not on the Base root.
            var surface = Part(prefab, "Surface").AddComponent<MeshRenderer>();
            var baseManager = prefab.AddComponent<BaseManager>();
            Set(baseManager, "surface", surface);
            return baseManager;
        }

        private static BuddyController BuddyPrefab()
        {
            var prefab = Prefab.Create("Buddy");
            var visual = Part(prefab, "Visual");
            // PositionSmoother, BuddyAnimator and the Animator share the Visual child. rootObject
            // points back at the prefab root.
            var smoother = visual.AddComponent<PositionSmoother>();
            var animator = visual.AddComponent<BuddyAnimator>();
            Set(animator, "animator", visual.AddComponent<Animator>());
            Set(animator, "rootObject", prefab);
            var body = Part(visual, "Body").AddComponent<SkinnedMeshRenderer>();
            var buddy = prefab.AddComponent<BuddyController>();
            Set(buddy, "visualObject", smoother);
            Set(buddy, "buddyAnimator", animator);
            Set(buddy, "bodyParts", new List<SkinnedMeshRenderer> { body });
            // Each string is used both as the part's name and as the BuddyController field it
            // fills, so it must match that field exactly. All three models start inactive.
            foreach (var weapon in new[] { "granade", "bazooka", "pistole" })
            {
                var model = Part(visual, weapon);
                model.SetActive(false);
                Set(buddy, weapon, model);
            }

            Set(buddy, "bazookaRig", Part(visual, "BazookaRig").AddComponent<Rig>());
            Set(buddy, "pistoleRig", Part(visual, "PistoleRig").AddComponent<Rig>());
            return buddy;
        }

        private static BoxScript BoxPrefab()
        {
            var prefab = Prefab.Create("Box");
            var box = prefab.AddComponent<BoxScript>();
            var visual = Part(prefab, "Visual");
            Set(box, "visualObject", visual.AddComponent<PositionSmoother>());
            Set(box, "boxRotator", visual.AddComponent<BoxRotator>());
            // The clip only has its name set.
            Set(box, "boxDestroySound", new AudioClip { name = "BoxDestroy" });
            return box;
        }

        private static ProjectileScript ProjectilePrefab()
        {
            var projectile = Viewed<ProjectileScript>("Projectile");
            // Rocket and Granade sit next to the Visual child made by Viewed, and both start
            // inactive.
            var rocket = Part(projectile.gameObject, "Rocket");
            var granade = Part(projectile.gameObject, "Granade");
            rocket.SetActive(false);
            granade.SetActive(false);
            Set(projectile, "rocket", rocket);
            Set(projectile, "granade", granade);
            // The explosion is a separate prefab, not a child, and goes through a public field
            // instead of Set.
            var explosion = Prefab.Create("Explosion");
            explosion.AddComponent<SelfDestruct>();
            projectile.explosion = explosion;
            return projectile;
        }

        private static VehicleScript VehiclePrefab()
        {
            var prefab = Prefab.Create("Tank");
            var hull = Part(prefab, "Hull");
            // TankScript lives on the Hull child. VehicleScript's visualObject receives that
            // TankScript rather than a PositionSmoother.
            var tank = hull.AddComponent<TankScript>();
            Set(tank, "visualObject", hull.AddComponent<PositionSmoother>());
            Set(tank, "top", Part(hull, "Top"));
            Set(tank, "buddyAttachPoint", Part(hull, "BuddyAttachPoint"));
            var vehicle = prefab.AddComponent<VehicleScript>();
            Set(vehicle, "visualObject", tank);
            return vehicle;
        }

        /// <summary>
        /// A prefab whose script shows a visual child through a PositionSmoother.
        /// </summary>
        private static T Viewed<T>(string name) where T : MonoBehaviour
        {
            var prefab = Prefab.Create(name);
            var script = prefab.AddComponent<T>();
            // T must declare a field named visualObject, or Set fails.
            Set(script, "visualObject", Part(prefab, "Visual").AddComponent<PositionSmoother>());
            return script;
        }

        /// <summary>
        /// A child object inside a prefab, kept out of every scene with it.
        /// </summary>
        private static GameObject Part(GameObject prefab, string name)
        {
            var part = Prefab.Create(name);
            // Passing false keeps the part's local transform as it is instead of preserving its
            // world position.
            part.transform.SetParent(prefab.transform, false);
            return part;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            // Unlike Part, this uses new GameObject, so the child belongs to the scene being
            // built.
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// Sets a serialized field, as Unity's deserializer does.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            // The field is looked up by exact name on the runtime type. A private field declared
            // only on a base class is not found. A wrong name gives null, and SetValue then throws
            // NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, value);
        }

        /// <summary>
        /// Asset paths are relative to the running program's folder, not to the current directory.
        /// </summary>
        private static string Asset(string path) => Path.Combine(AppContext.BaseDirectory, path);
    }
}
