/*
 * Moves a slime in hops between two world x limits and keeps its animator's Jumping and Falling
 * flags in step with its rigidbody. Move turns it at each limit and, when grounded, Jump sets its
 * velocity and raises Jumping; Update then swaps Jumping for Falling once it stops rising and
 * clears Falling on ground contact.
 */
using UnityEngine;

public class SlimeController : EnemiesController
{
    [SerializeField] private float _leftPoint = default;
    [SerializeField] private float _rightPoint= default;
    [SerializeField] private float _jumpLength = default;
    [SerializeField] private float _jumpHeight = default;
    [SerializeField] private LayerMask _groundLayer = default;

    private bool _facingLeft = true;

    protected override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        // Jumping gives way to Falling once upward speed drops below 0.1, so the swap happens near
        // the top of the arc.
        if (_Animator.GetBool("Jumping") && _RigidBody2D.velocity.y < 0.1f)
        {
            _Animator.SetBool("Falling", true);
            _Animator.SetBool("Jumping", false);
        }

        if (_Collider2D.IsTouchingLayers(_groundLayer) && _Animator.GetBool("Falling"))
        {
            _Animator.SetBool("Falling", false);
        }
    }

    private void Move()
    {
        if (_facingLeft)
        {
            if (transform.position.x > _leftPoint)
            {
                if (transform.localScale.x != 1)
                {
                    transform.localScale = Scale(1,1);
                }
                if (_Collider2D.IsTouchingLayers(_groundLayer))
                {
                    Jump(-_jumpLength);
                }
            }
            else
            {
                // Reaching the limit only turns the slime; it jumps the other way on the next
                // call.
                _facingLeft = false;
            }
        }
        else
        {
            if (transform.position.x < _rightPoint)
            {
                if (transform.localScale.x != -1)
                {
                    transform.localScale = Scale(-1,1);
                }
                if (_Collider2D.IsTouchingLayers(_groundLayer))
                {
                    Jump(_jumpLength);
                }
            }
            else
            {
                _facingLeft = true;
            }
        }
    }

    private void Jump(float jumpLength)
    {
        // Replaces the whole velocity: with _jumpLength 3 moving left, it becomes (-3,
        // _jumpHeight).
        _RigidBody2D.velocity = new Vector2(jumpLength, _jumpHeight);
        _Animator.SetBool("Jumping", true);
    }

    // Method to change the principal scale in X axis of transform for the images
    private Vector2 Scale(float x, float y) => new Vector2(x,y);

}
