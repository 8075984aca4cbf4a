using UnityEngine;

/// <summary>
/// Controls the movement and behavior of a bullet.
/// </summary>
public class Bullet : MonoBehaviour
{
    [SerializeField] private LayerMask _groundLayer;

    private Vector3 _startDirection;
    public SpriteRenderer SpriteRenderer;
    private GameObject _parentGameObject;
    private const float _speed = 10;
    private const float _rotationSpeed = 3;

    /// <summary>
    /// Gets or sets the parent game object.
    /// </summary>
    public GameObject Parent
    {
        get { return _parentGameObject; }
        set { _parentGameObject = value; }
    }

    /// <summary>
    /// Sets the start direction of the bullet.
    /// </summary>
    public Vector3 Direction
    {
        set { _startDirection = value; }
    }

    /// <summary>
    /// Sets the color of the bullet.
    /// </summary>
    public Color Color
    {
        set { SpriteRenderer.color = value; }
    }

    private void Awake()
    {
        SpriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    private void Start()
    {
        // Destroys the bullet two seconds after spawning, whether or not it hits anything.
        Destroy(gameObject, 2f);
    }

    private void Update()
    {
        // Moves at most _speed * deltaTime along _startDirection, so a unit-length direction gives
        // 10 units per second.
        transform.position = Vector3.MoveTowards(transform.position, transform.position + _startDirection, _speed * Time.deltaTime);
        transform.Rotate(0f, 0f, _rotationSpeed);
    }

    /// <summary>
    /// Called when the bullet enters a trigger collider.
    /// </summary>
    /// <param name="collider">The trigger collider.</param>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Hits on the shooter itself are ignored, so a bullet spawned inside the player does not
        // vanish at once.
        if (collider.TryGetComponent(out EnemiesController enemy) && enemy.gameObject != _parentGameObject)
        {
            Destroy(gameObject);
        }

        if (collider.TryGetComponent(out Player player) && player.gameObject != _parentGameObject)
        {
            Destroy(gameObject);
        }

        // Ground is probed with a 0.1 radius circle at the bullet's centre, so a ground trigger
        // touched only at the edge may not stop it.
        foreach (var item in Physics2D.OverlapCircleAll(transform.position, 0.1f, _groundLayer))
        {
            if (item.gameObject != gameObject)
            {
                Destroy(gameObject);
            }
        }
    }
}
