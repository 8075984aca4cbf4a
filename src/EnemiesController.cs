/*
 * Shared base for enemies. Start caches the components and the player's transform from
 * Player.SingletonInstance, so Player's Awake must run first. JumpedOn plays "Death", freezes the
 * body, disables the collider and sets _JumpedOn for subclasses to check. Player calls JumpedOn on
 * a stomp; a trigger hit from a bullet whose Parent has a Player component calls it too.
 */
using UnityEngine;

public class EnemiesController : MonoBehaviour
{
    protected Animator _Animator;
    protected AudioSource ExplosionSound;
    protected bool _JumpedOn;
    protected Rigidbody2D _RigidBody2D;
    protected Collider2D _Collider2D;
    protected Transform Target;
    protected SpriteRenderer _SpriteRenderer;

    protected virtual void Start()
    {
        Target = Player.SingletonInstance.transform;
        ExplosionSound = GetComponent<AudioSource>();
        _RigidBody2D = GetComponent<Rigidbody2D>();
        _Collider2D = GetComponent<Collider2D>();
        _Animator = GetComponent<Animator>();
        _SpriteRenderer = GetComponent<SpriteRenderer>();
    }

    protected virtual void Destroying()
    {
        Destroy(gameObject);
    }

    public virtual void JumpedOn()
    {
        _Animator.SetTrigger("Death");
        _RigidBody2D.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
        ExplosionSound.Play();
        // With the collider off, no further contact with the player registers.
        _Collider2D.enabled = false;
        _JumpedOn = true;
    }

    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.TryGetComponent(out Bullet bullet) && bullet.Parent.TryGetComponent<Player>(out var player))
        {
            JumpedOn();
        }
    }
}
