using UnityEngine;

/// <summary>
/// Represents a falling platform that falls after a delay when the player collides with it.
/// </summary>
public class FallingPlatform : MonoBehaviour
{
    [SerializeField] private float _fallDelay;

    private const float _destroyingTime = 2;
    private Rigidbody2D _rigidBody2D;

    private void Start()
    {
        _rigidBody2D = GetComponent<Rigidbody2D>();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.TryGetComponent(out Player player))
        {
            // Each new player contact schedules another Fall; the platform is destroyed 2 seconds
            // after the first contact.
            Invoke("Fall", _fallDelay);
            Destroy(gameObject, _destroyingTime);
        }
    }

    private void Fall()
    {
        // Making the body dynamic lets gravity pull the platform down.
        _rigidBody2D.isKinematic = false;
    }
}
