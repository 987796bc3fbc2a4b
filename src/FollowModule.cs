using System;
using ModestTree;
using UniRx;
using UnityEngine;

/// <summary>
/// Protege para que o target esteja sempre dentro da area que pode ser vista pela camera e move-se para o cento sempre que necessario  
/// </summary>
public class FollowModule : CameraModule {
    // Usado para impedir que a camera acompanhe o player e use-a como um lugar statico a ser visto
    public bool dontFollowPlayer = false;

    // Para posicionar a camera para ver o player no centralizado da tela.
    // Não muda a sua posição instantaneamente e sim com um SmoothDamp
    public bool dontClampUntilPlayerCentralizeSelf = true;

    // Usar BoxCollider como um limitador? caso esse limitador seja menor que a area visualizavel da camera, a camera fica bloqueada na posição que estiver. Util para limiter a movimentação da camera para dentro de uma unica tile 
    private BoxCollider  camLimiter;

    /// <summary>
    /// Camera position held while following is off; it is refreshed only outside panorama mode.
    /// </summary>
    private Vector3      lastNotFollowingPoint;

    /// <summary>
    /// Viewport margins: the player counts as inside only between x 0.3..0.7 and y 0.4..0.6.
    /// </summary>
    private readonly Vector2 cameraBounds = new Vector2(0.3f, 0.4f);

    public Vector3 targetPointToMove;

    private Vector3      initialRotation;
    private Vector3      panoramaPosition;

    private Vector3      clampSmoothDampVel;

    private Tile[]       tiles;
    private IHighlightObject[]  highlightables;

    private readonly float        cameraHeight;

    private bool targetMode;
    
    public FollowModule(BoxCollider camLimiter, float cameraHeight, Vector3 panoramaPosition, IHighlightObject[] highlightables,
        Tile[]       tiles) {
        this.camLimiter         = camLimiter;
        this.panoramaPosition   = panoramaPosition;
        this.highlightables     = highlightables;
        this.tiles              = tiles;
        this.cameraHeight       = cameraHeight;
        // Begins at 1, so the module counts as in panorama mode until the first UpdateFollowTarget
        // recomputes it from the camera height.
        this.currentPanoramaPercent = 1;
    }
        
    [Sirenix.OdinInspector.ShowInInspector]
    public float currentPanoramaPercent {
        get;
        private set;
    }

    [Sirenix.OdinInspector.ShowInInspector]
    public bool isOnPanoramaMode => this.currentPanoramaPercent > 0.01f;

    public override void Start() {
        initialRotation = this.camera.transform.eulerAngles;
        
        CentralizePlayer();
    }

    public override void Update() {
        if (this.dontClampUntilPlayerCentralizeSelf) {
            if (PlayerIsInsideCameraBounds()) {
                dontClampUntilPlayerCentralizeSelf = false;
            }else if(GetPlayerPointInBounds() is var playerPoint && ((playerPoint - Vector2.one/2f)*2).Abs() is var absPlayerPoint) {
                if (absPlayerPoint.x > 0.9f || absPlayerPoint.y > 0.9f) {
                    dontClampUntilPlayerCentralizeSelf = false;
                }
            }
        }else if (!PlayerIsInsideCameraBounds()) {
            // Re-centers only once the player leaves the central box, so small moves don't pull
            // the camera.
            CentralizePlayer();
        }

        UpdateFollowTarget();
    }

    public void CentralizePlayer() {
        targetPointToMove = ClampInsideBounds(GetCameraPointToCentralizePlayer());
    }

    public bool PlayerIsInsideCameraBounds() {
        var point  = (Vector2) this.camera.WorldToViewportPoint(player.transform.position);
        var xBound = this.cameraBounds.x;
        var yBound = this.cameraBounds.y;

        if (point.x <= xBound || point.x >= (1f - xBound)) return false;
        if (point.y <= yBound || point.y >= (1f - yBound)) return false;

        return true;
    }

    /// <summary>
    /// Viewport flipped on both axes: 0 at the top-right edge, 1 at the bottom-left.
    /// </summary>
    private Vector2 GetPlayerPointInBounds() {
        return Vector3.one - this.camera.WorldToViewportPoint(player.transform.position);
    }

    public Vector3 GetCameraPointToCentralizePlayer() {
        // Finds the world point at screen center at the player's depth; only its horizontal offset
        // from the player is applied.
        Vector3 newPoint      = this.camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, Vector3.Distance(player.transform.position, this.camera.transform.position)));
        Vector3 distanceBetween = player.transform.position - newPoint;
        distanceBetween.y = 0;

        return this.camera.transform.position + distanceBetween;
    }

    public void UpdateFollowTarget() {
        Vector3 finalPoint = this.camera.transform.position;

        if (dontFollowPlayer) {
            if (!isOnPanoramaMode) {
                this.lastNotFollowingPoint = this.camera.transform.position;
            }

            finalPoint = targetMode ? panoramaPosition : lastNotFollowingPoint;
        }else if(targetMode){
            finalPoint = panoramaPosition;
        } else if (isOnPanoramaMode) {
            finalPoint = targetPointToMove.WithY(cameraHeight);
        } else {
            finalPoint = ClampInsideBounds(targetPointToMove.WithY(cameraHeight));
        }

        this.camera.transform.position = Vector3.SmoothDamp(this.camera.transform.position, finalPoint, ref this.clampSmoothDampVel, 0.5f);

        // 0 at follow height, 1 at panorama height; for example a camera at height 15 between 10
        // and 20 gives 0.5.
        this.currentPanoramaPercent = Mathf.Clamp01(Mathf.InverseLerp(this.cameraHeight, this.panoramaPosition.y, this.camera.transform.position.y));
    }

    public void ClampCamera() {
        this.camera.transform.position = ClampInsideBounds(this.camera.transform.position);
    }

    //Limita a camera para permanecer dentro de um bound de objeto 
    public Vector3 ClampInsideBounds(Vector3 curPos) {
        if(camLimiter == null) return curPos;
            
        // Visible height at cameraHeight depth for the vertical field of view; with FOV 60 and
        // height 10, about 11.5.
        float visHeight = 2.0f * cameraHeight * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);

        var camWidth   = visHeight * camera.aspect;
        var halfVisWid = camWidth  / 2;

        var camMin = camLimiter.bounds.min;
        var camMax = camLimiter.bounds.max;

        //Posiciona a camera para parar de seguir o player quando chegar no limite do objeto camLimited
        return new Vector3(Mathf.Clamp(curPos.x, camMin.x + halfVisWid, camMax.x - halfVisWid),
                           curPos.y,
                           Mathf.Clamp(curPos.z, camMin.z + visHeight, camMax.z));
    }

    public void SetPanoramaMode(bool panoramaState) {
        targetMode = panoramaState;
        
        var playerTile = player.GetTile();
        for (var i = 0; i < tiles.Length; i++) {
            if (panoramaState) {
                // Animation is chosen only for tiles never shown or without one; the player's tile
                // gets Default, the others Combo.
                if (tiles[i].showCount == 0 || tiles[i].currentAnimation == Tile.Animation.NoAnimation) {
                    if (tiles[i] == playerTile) {
                        tiles[i].SetAnimation(Tile.Animation.Default);
                    } else {
                        tiles[i].SetAnimation(Tile.Animation.Combo);
                    }
                }
                
                tiles[i].Show();
            }else {
                if (tiles[i] == playerTile) {
                    tiles[i].SetAnimation(Tile.Animation.Default);
                }
                
                tiles[i].Hide();
            }
        }

        highlightables.ForEach(h => h.SetOutline(panoramaState));
    }

    IObservable<bool> panoramaStateChangeStream;
    public IObservable<bool> OnPanoramaStateChangeAsObservable()
    {
        // The stream is made once and cached, so every caller shares it.
        return this.panoramaStateChangeStream ?? (this.panoramaStateChangeStream = this.ObserveEveryValueChanged(a => a.isOnPanoramaMode));
    }
}
