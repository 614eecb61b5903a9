using System;
using System.Reflection;
using Dollhouse;
using Dollhouse.PlayerController;
using UnityEngine;

/// <summary>
/// Test-only player prefab: the level assets hold the game's player prefab, which is not part of
/// this project. The template carries the game's own player components as the player code reads
/// them (the entity with its controller, motor and actions beside it, the model with animator, IK
/// and head bone below it, and the camera, interact checker, doodle preview and Marie prefabs it
/// instantiates), with the plainest values. It is registered under the player's Bolt prefab id and
/// spawned the way the level load does (GameController.SpawnPlayer).
/// </summary>
public static class TestPlayer
{
    /// <summary>Registers the template and spawns the local player (api.localPlayerEntity).</summary>
    public static void Spawn(DollhouseAPI api)
    {
        SceneObjects scene = new SceneObjects();
        BoltNetwork.RegisterPrefab(BoltPrefabs.PlayerControllerPrefab, Template(scene));
        typeof(GameController).GetMethod("SpawnPlayer", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(api.gameManager, new object[] { Vector3.zero, Quaternion.identity });
    }

    private static GameObject Template(SceneObjects scene)
    {
        // The prefabs live under an inactive holder: they do not wake there, their copies do.
        GameObject prefabs = new GameObject("TestPlayerPrefabs");
        prefabs.SetActive(false);
        GameObject camera = scene.Child(prefabs, "PlayerCamera");
        scene.Add<Camera>(camera);
        scene.Add<PostProcessingController>(camera);
        scene.Add<AmplifyColorEffect>(camera);
        scene.Add<AmplifyColorRenderMask>(camera);
        scene.Add<AudioLowPassFilter>(camera);
        scene.Add<VolumetricFogAndMist.VolumetricFog>(camera);
        scene.Add<Kino.AnalogGlitch>(camera);
        scene.Add<CameraFilterPack_TV_BrokenGlass>(camera);
        scene.Add<CameraFilterPack_FX_Drunk2>(camera);
        scene.Add<CameraFilterPack_3D_Distortion>(camera);
        scene.Add<CameraFilterPack_TV_Distorted>(camera);
        scene.Add<UnityStandardAssets.ImageEffects.BlurOptimized>(camera);
        GameObject headLight = scene.Child(camera, "HeadLight");
        scene.Child<Light>(headLight, "Light");
        scene.Add<HeadLightController>(headLight);
        scene.Add<ImageEffectsController>(camera);

        GameObject checker = scene.Child(prefabs, "InteractChecker");
        scene.Add<CapsuleCollider>(checker).isTrigger = true;
        scene.Child<Camera>(checker, "TargettingCamera");
        scene.Add<InteractController>(checker);
        GameObject preview = scene.Child(prefabs, "DoodlePreview");
        scene.Add<MeshRenderer>(preview);
        scene.Add<DoodlePreviewController>(preview);
        GameObject marie = scene.Child(prefabs, "MarieAugment");
        scene.Add<AugmentMarie>(marie);

        GameObject player = scene.Child(prefabs, "Player");
        scene.Add<CharacterController>(player);
        scene.Add<AudioSource>(player);
        scene.Add<BoltEntity>(player);
        scene.Add<PlayerMotor>(player);
        scene.Add<PlayerDoAction>(player);
        GameObject model = scene.Child(player, "Model");
        scene.Add<Animator>(model);
        scene.Child(model, "Head");
        scene.Add<PlayerIK>(model);
        PlayerController controller = scene.Add<PlayerController>(player);
        SceneObjects.Set(controller, "mainCameraPrefab", camera);
        SceneObjects.Set(controller, "interactCheckerPrefab", checker);
        SceneObjects.Set(controller, "doodlePreviewPrefab", preview);
        SceneObjects.Set(controller, "marieAugmentPrefab", marie);
        return player;
    }
}
