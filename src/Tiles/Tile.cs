using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One square of the board. Its EntityDetector knows what stands on it, and its Animator shows the
/// highlight used for paths, targets and box moves.
/// </summary>
public class Tile : Entity
{
    public enum Animation
    {
        NoAnimation,
        Default,
        Combo,
        Selected,
        Target,
        Arrow
    }

    [SerializeField] private EntityDetector entityDetector;
    [SerializeField] private Animator animator;
    [Tooltip("Turned by SetDirection to show the way of a box move.")]
    [SerializeField] private Transform arrow;

    private static readonly int visibleKey = Animator.StringToHash("visible");
    private static readonly int animationKey = Animator.StringToHash("animation");

    /// <summary>
    /// The enabled tiles, searched by GetTileAtPoint.
    /// </summary>
    private static readonly List<Tile> enabledTiles = new List<Tile>();

    /// <summary>
    /// How many times the tile has been shown.
    /// </summary>
    public int showCount { get; private set; }
    public Animation currentAnimation { get; private set; }

    private void OnEnable()
    {
        enabledTiles.Add(this);
    }

    private void OnDisable()
    {
        enabledTiles.Remove(this);
    }

    #region Highlight

    public void Show()
    {
        showCount++;
        animator.SetBool(visibleKey, true);
    }

    public void Hide()
    {
        animator.SetBool(visibleKey, false);
        currentAnimation = Animation.NoAnimation;
    }

    public void SetAnimation(Animation animation)
    {
        currentAnimation = animation;
        animator.SetInteger(animationKey, (int)animation);
    }

    public void ShowWithAnimation(Animation animation)
    {
        SetAnimation(animation);
        Show();
    }

    public void UseDefaultAnimation()
    {
        SetAnimation(Animation.Default);
    }

    /// <summary>
    /// Turns the arrow to point along the direction on the ground plane.
    /// </summary>
    public void SetDirection(Vector3 direction)
    {
        direction.y = 0;
        if (arrow == null || direction == Vector3.zero)
            return;

        arrow.rotation = Quaternion.LookRotation(direction, Vector3.up);
    }

    #endregion

    #region Finding tiles

    /// <summary>
    /// The tile under a screen point, by a ray on the Tile layer; a null camera means the main one.
    /// </summary>
    public static Tile FromScreenPoint(Vector2 screenPoint, Camera camera)
    {
        if (camera == null)
            camera = Camera.main;
        if (camera == null)
            return null;

        var ray = camera.ScreenPointToRay(screenPoint);
        if (Physics.Raycast(ray, out var hit, float.PositiveInfinity, LayerMask.GetMask("Tile")))
            return hit.collider.GetComponent<Tile>();

        return null;
    }

    /// <summary>
    /// The tile whose centre is within half a unit of the point on x and z (the nearest one if two
    /// are), or null.
    /// </summary>
    public static Tile GetTileAtPoint(Vector3 point)
    {
        Tile found = null;
        var foundDistance = float.MaxValue;

        foreach (var tile in enabledTiles)
        {
            // A tile destroyed with its scene may still be listed.
            if (tile == null)
                continue;

            var offset = tile.position - point;
            if (Mathf.Abs(offset.x) > 0.5f || Mathf.Abs(offset.z) > 0.5f)
                continue;

            var distance = offset.x * offset.x + offset.z * offset.z;
            if (distance < foundDistance)
            {
                found = tile;
                foundDistance = distance;
            }
        }

        return found;
    }

    public static bool TryGetTileAtPoint(Vector3 point, out Tile tile)
    {
        tile = GetTileAtPoint(point);
        return tile != null;
    }

    /// <summary>
    /// True when the other tile is one unit away on x or on z, not diagonally.
    /// </summary>
    public bool HasNeighbor(Tile other)
    {
        if (other == null || other == this)
            return false;

        var dx = Mathf.Abs(other.position.x - position.x);
        var dz = Mathf.Abs(other.position.z - position.z);

        return (Mathf.Abs(dx - 1) < 0.1f && dz < 0.1f) ||
               (Mathf.Abs(dz - 1) < 0.1f && dx < 0.1f);
    }

    /// <summary>
    /// The free tiles one, two, ... units away in the direction (rounded to the grid). It stops
    /// before a missing tile, a wall, or a tile that something blocks.
    /// </summary>
    public Tile[] GetSequencialValidTiles(Vector3 direction)
    {
        var step = new Vector3(Mathf.RoundToInt(direction.x), 0, Mathf.RoundToInt(direction.z));
        var validTiles = new List<Tile>();

        if (step == Vector3.zero)
            return validTiles.ToArray();

        var previous = this;
        for (var i = 1; TryGetTileAtPoint(position + step * i, out var next); i++)
        {
            if (next == previous || HasWall(previous, next) || next.IsBlocked())
                break;

            validTiles.Add(next);
            previous = next;
        }

        return validTiles.ToArray();
    }

    /// <summary>
    /// Blocked by a Human or by an interactable that cannot be joined.
    /// </summary>
    private bool IsBlocked()
    {
        return GetEntitiesInside().Any(entity =>
            entity is Human || (entity is IInteractable interactable && !interactable.canJoinTile));
    }

    #endregion

    #region What stands on it

    /// <summary>
    /// The entities on this tile, leaving out destroyed ones.
    /// </summary>
    private IEnumerable<Entity> GetEntitiesInside()
    {
        return entityDetector.entitiesInside.Where(entity => entity != null && entity != this);
    }

    public T GetObject<T>() where T : class
    {
        return GetEntitiesInside().OfType<T>().FirstOrDefault();
    }

    public bool TryGetObject<T>(out T obj) where T : class
    {
        obj = GetObject<T>();
        return obj != null;
    }

    public IInteractable GetInteractable()
    {
        return GetObject<IInteractable>();
    }

    public T GetInteractable<T>() where T : class, IInteractable
    {
        return GetObject<T>();
    }

    public bool TryGetInteractable(out IInteractable interactable)
    {
        interactable = GetInteractable();
        return interactable != null;
    }

    public Zombie GetZombie()
    {
        return GetObject<Zombie>();
    }

    #endregion
}
