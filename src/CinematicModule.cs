/*
 * Drives a cinematic camera shot that frames a zombie and the player. BeginCinematic stores the
 * target and the current position. While the state is Begin, Update picks a wall-free vantage
 * point every frame and eases toward it, looking at a point just above the pair's midpoint.
 * EndCinematicCamera switches to End, which stops that per-frame pull. It then tweens back to the
 * saved position and to the rotation captured in Start, and clears inCinematicMode when the tween
 * completes. Update reads targetZombie, so BeginCinematic must run before the first Begin-state
 * frame.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class CinematicModule : CameraModule {
    public bool inCinematicMode;

    private Vector3 initialRotation;
    private Vector3 initialPosition;
    private Vector3 velocity;
    
    private Vector3 targetCinematicPoint;
    private Zombie targetZombie;

    /// <summary>
    /// Only Begin drives Update; End exists so the per-frame SmoothDamp stops overwriting the
    /// DOTween return tween.
    /// </summary>
    private enum State {
        Begin,
        End,
    }

    /// <summary>
    /// FindNiceAngle tries whole-degree upward tilts from minAngle up to maxAngle minus one, so 60
    /// to 74 with these defaults.
    /// </summary>
    [SerializeField] private int minAngle = 60;
    [SerializeField] private int maxAngle = 75;
    /// <summary>
    /// A candidate is kept only when its horizontal view direction is less than this many degrees
    /// from the camera's current forward.
    /// </summary>
    [SerializeField] private float maxYaw = 91;
    
    private State state;
    
    public CinematicModule() {
        
    }
    
    public override void Start() {
        this.initialRotation = this.camera.transform.eulerAngles;
        
        this.state = State.Begin;
    }

    public override void Update() {
        if (this.state == State.Begin) {
            FindNicePointToMove(this.targetZombie.transform, this.player.transform, out var point, out var lookAtPoint);
            
            // The 0.5 second smoothing time makes the camera glide, because the point is
            // recomputed every frame as the zombie and player move.
            this.transform.position = Vector3.SmoothDamp(this.transform.position, point, ref this.velocity, 0.5f);

            this.transform.LookAt(lookAtPoint);    
        }
    }

    public void BeginCinematic(Zombie zombie) {
        this.targetZombie = zombie;
        this.initialPosition = this.transform.position;
        this.inCinematicMode = true;
        this.state = State.Begin;
        FindNicePointToMove(zombie.transform, this.player.transform, out this.targetCinematicPoint, out _);
    }

    public void EndCinematicCamera() {
        this.state = State.End;

        // Position and rotation tweens are joined so they run together over one second;
        // inCinematicMode stays true until both finish.
        DOTween.Sequence()
            .Append(this.transform.DOMove(this.initialPosition, 1))
            .Join(this.transform.DORotate(this.initialRotation, 1, RotateMode.FastBeyond360))
            .OnComplete(() => inCinematicMode = false);
    }

    /// <summary>
    /// Example: zombie at (0,0,0) and player at (4,0,0) give center (2,0,0), candidates at (2,4,0)
    /// plus or minus 4 along the zombie's right, and a look point (2,1,0). The candidate closer to
    /// the camera is tried first. It is tilted until a 6 unit ray is clear of walls, and the camera
    /// is placed 5 units out along that ray.
    /// </summary>
    private void FindNicePointToMove(Transform zombie, Transform player, out Vector3 worldPoint, out Vector3 lookAtPoint) {
        var centerPoint = (zombie.position + player.position) / 2;
        var planePoint = centerPoint + Vector3.up * 4;
        var points = new[] {planePoint + zombie.right*4, planePoint - zombie.right*4}.OrderBy(vector3 => Vector3.Distance(vector3, this.transform.position)).ToArray();

        lookAtPoint = centerPoint + Vector3.up;
        
        for (var i = 0; i < points.Length; i++) {
            var point = points[i];

            if (FindNiceAngle(centerPoint, point, minAngle, maxAngle, 6, out var goodDirection)) {
                worldPoint = centerPoint + goodDirection * 5;

                if (!IsGoodYaw(lookAtPoint, worldPoint)) continue;
                
                return;
            }
        }

        // Reached only when both side candidates are blocked or turn too far from the current
        // view.
        worldPoint = GetProceduralPoint(lookAtPoint);
    }

    /// <summary>
    /// Tries 20 horizontal directions 18 degrees apart (PI/10 radians) on a 4 unit ring around the
    /// look point, with a 5 unit wall check and a 4 unit placement. It returns Vector3.zero when
    /// every direction fails.
    /// </summary>
    private Vector3 GetProceduralPoint(Vector3 lookAtPoint) {
        var points = Enumerable.Range(0, 20).Select(i => {
            var angle = Mathf.PI / 10 * i;

            return new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
        }).OrderBy(vector3 => Vector3.Distance(vector3, this.transform.position)).ToArray();
        
        for (var i = 0; i < 20; i++) {
            var point = points[i];
            
            var targetPoint = lookAtPoint + point * 4;
            
            if (FindNiceAngle(lookAtPoint, targetPoint, minAngle, maxAngle, 5, out var goodDirection)) {
                var finalPoint = lookAtPoint + goodDirection * 4;

                if(!IsGoodYaw(lookAtPoint, finalPoint)) continue;
                
                return finalPoint;
            }
        }

        return Vector3.zero;
    }

    private static bool FindNiceAngle(Vector3 origin, Vector3 target, int initialIncrementalAngle, int maxIncrementalAngle, float maxDistance, out Vector3 goodDirection) {
        for (var i = initialIncrementalAngle; i < maxIncrementalAngle; i++) {
            var direction = target - origin;
            // Only the horizontal heading toward the target is kept; the pitch then comes solely
            // from the loop angle.
            var targetAngle = Mathf.Atan2(direction.x, direction.z);
            var dirPoint = new Vector3(Mathf.Sin(targetAngle), 0, Mathf.Cos(targetAngle));

            var lookRotation = Quaternion.LookRotation(dirPoint);
            // A negative angle about the x axis tilts the forward vector upward by i degrees.
            var quaternion = lookRotation * Quaternion.AngleAxis(-i, new Vector3(1, 0, 0));

            goodDirection = quaternion * Vector3.forward;

            if (!Physics.Raycast(origin, goodDirection, maxDistance, LayerMask.GetMask("Wall", "CameraWall"))) return true;
        }

        goodDirection = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Returns false when a wall or camera wall lies on the line to either point 2 units or 1 unit
    /// above the given root position.
    /// </summary>
    private static bool CanSee(Vector3 cameraPosition, Vector3 rootHumanPosition) {
        var checkMask = LayerMask.GetMask(new string[] { "Wall", "CameraWall" });    

        var headPosition = rootHumanPosition + Vector3.up * 2.0f;
        var centerPosition = rootHumanPosition + Vector3.up * 1.0f;

        // Primeiro fazemos a ceneca da cabeça e depois do centro do modelo do player
        if (Physics.Linecast(cameraPosition, headPosition, checkMask)) {
            return false;
        }

        if (Physics.Linecast(cameraPosition, centerPosition, checkMask)) {
            return false;
        }
	    
        return true;
    }

    private bool IsGoodYaw(Vector3 lookAtPoint, Vector3 finalPoint) {
        // Both directions are flattened with WithY(0). Vector3.Angle ignores length, so the second
        // one needs no normalizing.
        var dir1 = (lookAtPoint - finalPoint).WithY(0).normalized;
        var dir2 = this.transform.forward.WithY(0);
        
        return Vector3.Angle(dir1, dir2) < maxYaw;
    }
}
