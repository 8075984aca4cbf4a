/*
 * Each physics step, moves the platform by SpeedX and _speedY times the fixed step, forward or
 * back, reversing at its bounds. _ableToChangeDirection picks which bounds apply: false uses the y
 * limits, true the x limits. SpeedX is public so LeverArm can start a platform from rest.
 */
using UnityEngine;

public class MovingPlatform : MonoBehaviour
{
    [SerializeField] private float _rightPoint;
    [SerializeField] private float _leftPoint;
    [SerializeField] private float _upPoint;
    [SerializeField] private float _downPoint;
    [SerializeField] public float SpeedX;
    [SerializeField] private float _speedY;
    [SerializeField] private bool _ableToChangeDirection;

    private bool _movingForward = true;

    private void FixedUpdate()
    {
        // Reversal happens only after passing a bound, so the platform overshoots by up to one
        // step. With speed 2 and a 0.02 step, that is 0.04.
        if (transform.position.y > _upPoint && !_ableToChangeDirection)
        {
            _movingForward = false;
        }
        else if (transform.position.y < _downPoint && !_ableToChangeDirection)
        {
            _movingForward = true;
        }

        if (transform.position.x > _rightPoint && _ableToChangeDirection)
        {
            _movingForward = false;
        }
        else if (transform.position.x < _leftPoint && _ableToChangeDirection)
        {
            _movingForward = true;
        }

        // Both axes move together, so a platform with both speeds set travels diagonally.
        if (_movingForward)
        {
            transform.position = new Vector2(transform.position.x + SpeedX * Time.fixedDeltaTime, transform.position.y + _speedY * Time.fixedDeltaTime);
        }
        else
        {
            transform.position = new Vector2(transform.position.x - SpeedX * Time.fixedDeltaTime, transform.position.y - _speedY * Time.fixedDeltaTime);
        }
    }
}
