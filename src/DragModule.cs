/*
 * Pans the camera across the ground by touch or mouse drag and keeps the motion going with inertia
 * after release. Each screen point is projected to a world point. The camera shifts by the
 * horizontal difference so the grabbed spot stays under the pointer. When no input is active, the
 * last drag speed decays over about a quarter second. Begin, update and end events, also offered
 * as observables, let other code react to drags.
 */
using System;
using System.Diagnostics;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

public class DragModule : CameraModule {
    public Vector3 lastWorldPos;
    public Vector3 inputDragSpeed;
    /// <summary>
    /// Velocity state for the inertia SmoothDamp. It is reset when a drag ends so the decay starts
    /// fresh.
    /// </summary>
    public Vector3 dragSpeedSmoothDamp;

    private readonly FollowModule followModule;

    public DragModule(FollowModule followModule) {
        this.followModule = followModule;
    }

    [Sirenix.OdinInspector.ShowInInspector]
    public bool isPlayerDragging { get; private set; }

    /// <summary>
    /// Begin and end carry the screen position; update carries the world-space camera shift.
    /// </summary>
    public event Action<Vector3> OnDragBegin;
    public event Action<Vector3> OnDragUpdate;
    public event Action<Vector3> OnDragEnd;

    /// <summary>
    /// Dragging is ignored over UI (a drag already under way goes on to its end), in panorama
    /// mode, or while the player is drawing a walk path.
    /// </summary>
    public override void Update() {
        var ignoreDrag =
            EventSystem.current.IsPointerOverGameObject() && isPlayerDragging == false ||
            followModule.isOnPanoramaMode ||
            player.isCreatingWalkPath;

        if(ignoreDrag) {
            return;
        }

        // Mouse input is read only when there are no touches, so touch takes priority.
        if(Input.touchCount > 0) {
            var touch = Input.GetTouch(0);

            switch(touch.phase) {
                case TouchPhase.Began:
                    InputBegin(touch.position);

                    break;

                case TouchPhase.Moved:
                    InputUpdate(touch.position);

                    break;

                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    InputEnd(touch.position);

                    break;
            }
        }else if(Input.GetMouseButtonDown(0)) {
            InputBegin(Input.mousePosition);
        }else if(Input.GetMouseButton(0)) {
            InputUpdate(Input.mousePosition);
        }else if(Input.GetMouseButtonUp(0)) {
            InputEnd(Input.mousePosition);
        } else {
            SmoothDamp();
        }
    }

    private Vector3 ClampThisShit(Vector3 v, Vector3 min, Vector3 max) {
        // Takes the component-wise maximum with max first, then the minimum with min.
        return Vector3.Min(Vector3.Max(v, max), min);
    }

    private void SmoothDamp() {
        // Y is zeroed so inertia never changes camera height.
        var speed = this.inputDragSpeed * Time.deltaTime;

        speed.y = 0;

        camera.transform.position += speed;

        this.inputDragSpeed = Vector3.SmoothDamp(this.inputDragSpeed, Vector3.zero, ref this.dragSpeedSmoothDamp, 0.25f);
    }

    private void InputBegin(Vector2 screenPoint) {
        this.lastWorldPos = GetWorldPoint(screenPoint);
        // Speed is cleared so a new touch stops any remaining inertia at once.
        inputDragSpeed = Vector3.zero;
        OnDragBegin?.Invoke(screenPoint);
    }

    private void InputUpdate(Vector2 screenPoint) {
        var worldPoint = GetWorldPoint(screenPoint);

        // Reversed difference: dragging right moves the camera left, so the grabbed point follows
        // the pointer.
        var dif = lastWorldPos - worldPoint;

        dif.y = 0;

        if(dif.magnitude > float.Epsilon) {
            OnDragUpdate?.Invoke(dif);

            // Set only after real movement, so a tap without motion never counts as a drag.
            isPlayerDragging = true;

            this.camera.transform.position += dif;

            // Re-projected after the camera move, so the next frame measures from the pointer's
            // new ground spot.
            this.lastWorldPos = GetWorldPoint(screenPoint);

            // With flat ground this is about the shift per second. For example, 0.2 units in a
            // 0.02 second frame gives 10 units per second of inertia.
            this.inputDragSpeed = (this.lastWorldPos - worldPoint) / Time.deltaTime;
        }
    }

    private void InputEnd(Vector2 screenPoint) {
        isPlayerDragging = false;
        // inputDragSpeed is kept, so the camera coasts after release.
        this.dragSpeedSmoothDamp = Vector3.zero;
        OnDragEnd?.Invoke(screenPoint);
    }

    /// <summary>
    /// Clameia para que o player nunca saia de visão da camera 
    /// </summary>
    private void ClampToKeepPlayerInView() {
        Vector3 playerViewportPos = camera.WorldToViewportPoint(player.position);
        var leftPosViewport = playerViewportPos;
        var rightPosViewport = playerViewportPos;

        var bottomPosViewport = playerViewportPos;
        var topPosViewport = playerViewportPos;

        // Horizontal and vertical limits sit 10% inside each screen edge.
        leftPosViewport.x = 0.1f;
        rightPosViewport.x = 0.9f;

        bottomPosViewport.y = 0.1f;
        topPosViewport.y = 0.9f;

        var leftPosWorld = camera.ViewportToWorldPoint(leftPosViewport);
        var rightPosWorld = camera.ViewportToWorldPoint(rightPosViewport);

        var bottomPosWorld = camera.ViewportToWorldPoint(bottomPosViewport);
        var topPosWorld = camera.ViewportToWorldPoint(topPosViewport);

        var clampedLeftOrRightPos = ClampThisShit(player.position, leftPosWorld, rightPosWorld);
        var clampedBotOrTopPos = ClampThisShit(player.position, bottomPosWorld, topPosWorld);

        clampedBotOrTopPos.y =
            clampedLeftOrRightPos.y =
                //Sempre manter a altura uniforme
                player.position.y;

        DebugExtension.DebugPoint(clampedBotOrTopPos, Color.red, 1.0f);
            
        DebugExtension.DebugPoint(clampedLeftOrRightPos, Color.blue, 1.0f);
        Debug.DrawLine(clampedLeftOrRightPos, player.position);
        Debug.DrawLine(clampedBotOrTopPos, player.position);

        var leftOrRightDif = player.position - clampedLeftOrRightPos;
        var botOrTopDif = player.position - clampedBotOrTopPos;

        var finalDif = leftOrRightDif + botOrTopDif;

        // A correction larger than one unit also stops inertia, so coasting does not push straight
        // back out.
        if(finalDif.magnitude > 1.0f) {
            inputDragSpeed = dragSpeedSmoothDamp = Vector3.zero;
        }

        camera.transform.position += finalDif;
    }

    private Vector3 GetWorldPoint(Vector2 screenPoint) {
        var ray = camera.ScreenPointToRay(screenPoint);

        // Only colliders on the layer selected by bit mask 512 count as ground.
        if (Physics.Raycast(ray, out var hit, float.PositiveInfinity, 512)) {
            return hit.point;
        }

        // Without a ground hit, the point is taken at a depth equal to the camera's height.
        var zAxis = camera.transform.position.y;
        
        return camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, zAxis));
    }

    public IObservable<Vector3> OnDragBeginAsObservable() {
        // Each subscription adds its own handler to the event and removes it when disposed.
        return Observable.FromEvent<Vector3>(e => OnDragBegin += e, e => OnDragBegin -= e);
    }

    public IObservable<Vector3> OnDragUpdateObservable() {
        return Observable.FromEvent<Vector3>(e => OnDragUpdate += e, e => OnDragUpdate -= e);
    }

    public IObservable<Vector3> OnDragEndAsObservable() {
        return Observable.FromEvent<Vector3>(e => OnDragEnd += e, e => OnDragEnd -= e);
    }
}
