/*
 * Base for camera modules: shared camera, player and transform, plus empty Start and Update hooks.
 */
using UnityEngine;

public abstract class CameraModule
{
    public Camera camera;
    public Player player;
    public Transform transform => camera.transform;

    virtual public void Start() { }
    virtual public void Update() { }
}
