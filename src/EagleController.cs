/*
 * Flying enemy that patrols left and right around a patrol point, chases the player within 4
 * units, and flies back when the player is farther away. Each frame StateControl sets three flags
 * from the two distances. StateMoveSpeed then picks one behaviour in the order neutral, angry,
 * return, and sets that behaviour's speed. Everything stops once JumpedOn has run.
 */
using UnityEngine;

public class EagleController : EnemiesController
{  
    [SerializeField] private Transform _patrollingPoint;

    private float _speed = 2;
    private const float _chaseStopDistance = 4;
    private const int _positionOfPatrolling = 5;
    private bool _neutralState;
    private bool _angryState;
    private bool _returnState;
    private bool _facingRight;

    protected override void Start()
    {
        base.Start();
    }

    protected void Update()
    {
        // Set by JumpedOn in the base class, which leaves the eagle where it was hit.
        if (_JumpedOn)
        {
            return;
        }

        StateControl();
        StateMoveSpeed();
    }

    private void StateControl()
    {
        // Neutral only begins within 5 units of the patrol point while not chasing. The return
        // branch never clears it, so a returning eagle resumes patrol once it crosses that radius.
        if (Vector2.Distance(transform.position, _patrollingPoint.position) < _positionOfPatrolling && _angryState == false)
        {
            _neutralState = true;
        }

        // At exactly 4 units neither branch runs, and the flags keep last frame's values.
        if (Vector2.Distance(transform.position, Target.position) < _chaseStopDistance)
        {
            _angryState = true;
            _neutralState = false;
            _returnState = false;
        }

        if (Vector2.Distance(transform.position, Target.position) > _chaseStopDistance)
        {
            _returnState = true;
            _angryState = false;
        }
    }

    private void StateMoveSpeed()
    {
        // Neutral takes precedence when several flags are set. Example: a player 3 units away sets
        // angry and clears neutral, so the eagle flies at 3.5 toward the player.
        if (_neutralState)
        {
            _speed = 2;
            Neutral();
        }
        else if (_angryState)
        {
            _speed = 3.5f;
            Angry();
        }
        else if (_returnState)
        {
            _speed = 3;
            Return();
        }
    }

    private void Neutral()
    {
        // Turns around once x leaves patrol x plus or minus 5. For a patrol point at x 10, it
        // reverses past 15 or below 5.
        if (transform.position.x > _patrollingPoint.position.x + _positionOfPatrolling)
        {
            _facingRight = false;
        }
        else if (transform.position.x < _patrollingPoint.position.x - _positionOfPatrolling)
        {
            _facingRight = true;
        }

        if (_facingRight == true)
        {
            transform.position = MoveSpeed(transform.position.x, transform.position.y, _speed);
            _SpriteRenderer.flipX = Mathf.Abs(transform.position.x) > 0;
        }
        else
        {
            transform.position = MoveSpeed(transform.position.x, transform.position.y, -_speed);
            _SpriteRenderer.flipX = Mathf.Abs(transform.position.x) < 0;
        }
    }

    private Vector2 MoveSpeed(float x, float y, float speed)
    {
        // Only x changes, so the eagle holds its height while patrolling.
        return new Vector2(x + speed * Time.deltaTime, y);
    }

    private void Angry()
    {
        State(Target);
    }

    private void Return()
    {
        State(_patrollingPoint);
    }

    private void Facing(Transform self, Transform target)
    {
        if (target.position.x > self.position.x)
        {
            _SpriteRenderer.flipX = true;
        }
        else 
        {
            _SpriteRenderer.flipX = false;
        }
    }

    private void State(Transform target)
    {
        // Moves straight at the target, vertically too, by at most speed times frame time.
        transform.position = Vector2.MoveTowards(transform.position, target.position, _speed * Time.deltaTime);
        Facing(transform, target);
    }
}
