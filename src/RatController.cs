using UnityEngine;

/// <summary>
/// Patrols around _patrollingPoint, chases Target inside _chaseStopDistance and walks back once the
/// player is farther away. Movement stops while _JumpedOn is set.
/// </summary>
public class RatController : EnemiesController
{
    [SerializeField] private Transform _patrollingPoint;
    private float _speed = 2f;

    private const float _chaseStopDistance = 3f;    // This controls the zone to start chasing the player

    public int PositionOfPatrolling;

    // Rat states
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
        // Once jumped on, the rat neither changes state nor moves again.
        if (_JumpedOn)
            return;

        // State flags are settled first so the speed chosen below matches this frame's state.
        StateControl();
        StateMoveSpeed();
    }

    // Method to make the states changes, who have to be selected at a time
    private void StateControl()
    {
        // First verify the position of rat against it start point of patrolling - Ensure we don't have two states at a time
        if(Vector2.Distance(transform.position, _patrollingPoint.position) < PositionOfPatrolling && !_angryState)
            _neutralState = true;
        
        // Angry when the player is close - Ensure we don't have two states at a time
        if (Vector2.Distance(transform.position, Target.position) < _chaseStopDistance )
        {
            // Angry wins over neutral and return, and the neutral check above skips while this
            // stays set.
            _angryState = true;
            _neutralState = false;
            _returnState = false;
        }

        // To Return when the player is away
        if (Vector2.Distance(transform.position,Target.position) > _chaseStopDistance)
        {
            // At exactly _chaseStopDistance neither branch runs and the previous state is kept.
            // Neutral is not cleared here, so a rat already in its patrol zone keeps patrolling.
            _returnState = true;
            _angryState = false;
        }
    }

    // Method selected the speed according to the state = State Machine
    private void StateMoveSpeed()
    {
        // Order gives neutral priority over angry, and angry over return, if several flags are set
        // together.
        if (_neutralState)
        {
            _speed = 2f;
            Neutral();
        }
        else if (_angryState)
        {
            _speed = 3.5f;
            Angry();
        }
        else if (_returnState)
        {
            _speed = 3f;
            Return();
        }
    }

    // How to control the rat's transition when it's neutral to angry or to return
    private void Neutral() 
    {
        // Method to make change the rat's movment when neutral
        if (transform.position.x > _patrollingPoint.position.x + PositionOfPatrolling)
            _facingRight = false;
        
        else if (transform.position.x < _patrollingPoint.position.x - PositionOfPatrolling)
            _facingRight = true;


        // Direction flips only past PositionOfPatrolling on either side of the point, so the rat
        // walks the full width, e.g. point at x=5 and 2 gives x 3 to 7.
        if (_facingRight)
        {
            transform.position = MoveSpeed(transform.position.x, transform.position.y, _speed);
            _SpriteRenderer.flipX = Mathf.Abs(transform.position.x) > 0;
        }
        else
        {
            transform.position = MoveSpeed(transform.position.x, transform.position.y,-_speed);
            _SpriteRenderer.flipX = Mathf.Abs(transform.position.x) < 0;
        }
    }

    // Method to change the ratio of the moviment
    private Vector2 MoveSpeed(float x, float y, float speed) => new Vector2(x + speed * Time.deltaTime, y);

    // Method to change the rat's speed when it's angry
    private void Angry() => State(Target);

    // Method to change the rat's speed when it's returning
    private void Return() => State(_patrollingPoint);

    // Method to alterate the transition of the states
    private void State(Transform target) 
    {
        // MoveTowards never overshoots the target, so a return ends on _patrollingPoint instead of
        // oscillating.
        transform.position = Vector2.MoveTowards(transform.position, target.position, _speed *  Time.deltaTime);
        Facing(transform, target);
    }

    // Method to changes the rat's facing when it change the states
    private void Facing(Transform self, Transform target)
    {
        // flipX true means the sprite faces right, matching the Neutral branch that sets it while
        // moving right.
        if (target.position.x > self.position.x)
            _SpriteRenderer.flipX = true;
        else
            _SpriteRenderer.flipX = false;
    }
}
