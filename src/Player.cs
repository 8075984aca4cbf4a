/*
 * Drives the player character. Update reads input, jumps, shoots, handles death and refreshes the
 * HUD and animator. FixedUpdate checks the ground, handles ladder snapping and horizontal
 * velocity, and keeps the intro text above the player. Ladder pieces, collectables and enemies
 * write into its public fields and call PowerUpEvent and JumpedOn. Awake publishes
 * SingletonInstance for other objects; Start reads the LivesBar and SaveSystem singletons after
 * every Awake has run. Taking damage turns on layer-collision ignores, which a coroutine turns off
 * about a second later.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class Player : MonoBehaviour
{
    private Animator _animator;
    private SpriteRenderer _spriteRenderer;

    /// <summary>
    /// Set and cleared by Ladder triggers; Climb also clears CanClimb when the player jumps off.
    /// </summary>
    [HideInInspector] public bool CanClimb;
    [HideInInspector] public bool BottomLadder;
    [HideInInspector] public bool TopLadder;

    private const float _climbSpeed = 3;
    public Ladder Ladder;
    /// <summary>
    /// Captured in Start and restored when leaving a ladder, since climbing sets gravity to 0.
    /// </summary>
    private float _normalGravity;

    [SerializeField] private LayerMask _groundLayer;
    private const float _groundedRadius = 0.2f;
    [SerializeField] private Transform _checkGround;
    private bool _isGrounded;
    private const float _moveSpeed = 25f;
    private float _horizontalMove = 0;
    private bool _facingRight = true;
    private Rigidbody2D _rigidBody2D;
    private Collider2D _collider2D;
    [SerializeField] private AudioSource _footstepsSound;
    [SerializeField] private AudioSource _jumpSound;
    [SerializeField] private AudioSource _hurtSound;
    [SerializeField] private AudioSource _shootSound;
    public int Coins;
    [SerializeField] private TextMeshProUGUI _ammoesText;
    [SerializeField] private TextMeshProUGUI _coinsText;
    [SerializeField] private TextMeshProUGUI _jumpText;
    private Bullet _bullet;
    private LivesBar _liveBar;
    [SerializeField] private ParticleSystem _dustParticle;
    [SerializeField] private ParticleSystem _damageParticle;
    [SerializeField] private TextMeshProUGUI _notEnoughCoinsText;
    [SerializeField] private TextMeshProUGUI _introduction;
    private SaveSystem _saveSystem;
    /// <summary>
    /// Ref state that Vector3.SmoothDamp carries between calls in Run.
    /// </summary>
    private Vector3 _velocity = Vector3.zero;
    /// <summary>
    /// Holds the last flipped local scale. Its x sign, 1 until the first turn, sets the bullet
    /// direction in Shoot.
    /// </summary>
    private Vector3 _scale = Vector2.one;

    public int Ammoes = 2;
    public int HitPoint = 5;
    private float _jumpForce = 650;

    /// <summary>
    /// Invoked by FixedUpdate when the ground check passes after a step in which it failed.
    /// </summary>
    [SerializeField] private UnityEngine.Events.UnityEvent OnLand;

    /// <summary>
    /// Gets the amount of remaining health points
    /// </summary>
    public int HP
    {
        get { return HitPoint; }
        // Values above 5 are ignored, so HP++ at 5 leaves 5, while decreases always pass, even
        // below 0. Writing HitPoint directly bypasses this cap.
        set
        {
            if (value <= 5)
            {
                HitPoint = value;
            }
        }
    }
    /// <summary>
    /// Gets a singleton instance of the <see cref="Player"/> class.
    /// </summary>
    public static Player SingletonInstance { get; private set; }

    private void Awake()
    {
        // Set in Awake so LivesBar, enemies and other readers find it in their own Awake or Start.
        SingletonInstance = this;

        if (OnLand == null)
        {
            OnLand = new UnityEngine.Events.UnityEvent();
        }
    }

    private void Start()
    {
        _liveBar = LivesBar.SingletonInstance;
        _saveSystem = SaveSystem.SingletonInstance;
        _rigidBody2D = GetComponent<Rigidbody2D>();
        _animator = GetComponent<Animator>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _bullet = Resources.Load<Bullet>("Bullet");
        _collider2D = GetComponent<Collider2D>();
        _normalGravity = _rigidBody2D.gravityScale;
        // Overrides any inspector value, so each load starts at full health.
        HitPoint = 5;
        // IgnoreLayerCollision changes global physics settings, not this object. This clears
        // ignores left by a damage blink that ResetDmg never finished.
        ResetDamage();
        StartCoroutine(ResetIntroductionText());
    }

    private void Update()
    {
        // Raw axis input of -1, 0 or 1 gives -25, 0 or 25, which Run turns into a velocity.
        _horizontalMove = Input.GetAxisRaw("Horizontal") * _moveSpeed;

        // _isGrounded comes from the last FixedUpdate, so a jump works only while the ground
        // circle overlaps.
        if (Input.GetButtonDown("Jump") && _isGrounded)
        {
            Jump();
        }

        if (Input.GetButtonDown("Fire1") && Ammoes > 0)
        {
            Shoot();
        }

        // Checked every frame, so the scene load or Load runs as soon as HP reaches 0.
        if (HP <= 0)
        {
            if (_saveSystem.CanSave)
            {
                SceneManager.LoadScene(0);
            }
            else 
            {
                _saveSystem.Load();
            }
        }

        _ammoesText.text = Ammoes.ToString();
        _coinsText.text = Coins.ToString();
        _liveBar.Refresh();
        Animations();
    }

    private void FixedUpdate()
    {
        // Remembers the previous step so OnLand fires only on the change from airborne to
        // grounded.
        var wasGrounded = _isGrounded;
        _isGrounded = false;

        foreach (var item in Physics2D.OverlapCircleAll(_checkGround.position, _groundedRadius, _groundLayer))
        {
            // Skips the player's own collider in case it lies on a ground layer.
            if (item.gameObject != gameObject)
            {
                _isGrounded = true;
                if (!wasGrounded)
                {
                    OnLand.Invoke();
                }
            }
        }

        Movement();
        TextFollow();
    }

    private void TextFollow()
    {
        Vector2 position = new(transform.position.x, transform.position.y + 2);
        _introduction.transform.position = position;
    }

    private void LoadControl()
    {
        if (HitPoint <= 0 && _saveSystem.CanSave)
        {
            SceneManager.LoadScene(0);
        }
        else 
        {
            _saveSystem.Load();
        }
    }

    private void Animations()
    {
        _animator.SetFloat("SpeedY", _rigidBody2D.velocity.y);
        _animator.SetFloat("SpeedX", Mathf.Abs(_horizontalMove));

        // LadderFixation sets Climbing during FixedUpdate. Climb then runs from Update each frame
        // until the player jumps off.
        if (_animator.GetBool("Climbing") == true)
        {
            Climb();
        }

        // Marks falling whenever vertical speed is under 0.1 while off the ground and off a
        // ladder, which includes the top of a jump. IsOnLandEvent and LadderFixation clear it.
        if (_rigidBody2D.velocity.y < 0.1f && _isGrounded == false && CanClimb == false)
        {
            _animator.SetBool("Falling", true);
        }
    }

    private void Movement()
    {
        LadderFixation();
        Run(_horizontalMove * Time.fixedDeltaTime);
    }

    private void Run(float moveSpeed)
    {
        // Example: 25 times a 0.02 fixed step gives 0.5, and times 10 gives 5 units per second. y
        // keeps the current vertical velocity, so gravity and jumps are untouched.
        Vector3 targetVelocity = new Vector2(moveSpeed * 10f, _rigidBody2D.velocity.y);
        _rigidBody2D.velocity = Vector3.SmoothDamp(_rigidBody2D.velocity, targetVelocity, ref _velocity, 0f);

        // Each turn flips the x scale and plays the dust effect.
        if (_horizontalMove > 0 && _facingRight == false)
        {
            Facing();
        }
        else if (_horizontalMove < 0 && _facingRight == true)
        {
            Facing();
        }
    }

    private void Facing()
    {
        // Negates the current x scale rather than setting it, so any scale size set in the scene
        // is kept.
        _facingRight = !_facingRight;
        _scale = transform.localScale;
        _scale.x *= -1f;
        transform.localScale = _scale;
        DustPlay();
    }

    private void DustPlay()
    {
        _dustParticle.Play();
    }

    public void IsOnLandEvent()
    {
        _animator.SetBool("Falling", false);
        _animator.SetBool("Jumping", false);
    }

    private void Jump()
    {
        // The force is 650, or 1000 during the power-up window that PowerUpEvent opens.
        _rigidBody2D.AddForce(Vector2.up * _jumpForce);
        _animator.SetBool("Jumping", true);
        _jumpSound.Play();
        DustPlay();
    }

    private void Shoot()
    {
        Ammoes--;
        _shootSound.Play();
        // The prefab is loaded from Resources in Start. Setting Parent lets the bullet and the
        // damage checks ignore the shooter.
        Bullet newBullet = Instantiate(_bullet, transform.position, _bullet.transform.rotation);
        newBullet.Parent = gameObject;
        // transform.right times the sign of _scale.x: after one turn _scale.x is -1, and the
        // bullet travels opposite to transform.right.
        newBullet.Direction = newBullet.transform.right * _scale.x;
    }

    private void ReceiveDamage()
    {
        HP--;
        _hurtSound.Play();
        _damageParticle.Play();
        // Ignores collisions between layers 3 and 7 and between 10 and 7 until ResetDmg restores
        // them after its blink.
        Physics2D.IgnoreLayerCollision(3, 7, true);
        Physics2D.IgnoreLayerCollision(10, 7, true);
        StartCoroutine(ResetDmg());
    }

    public void PowerUpEvent()
    {
        _jumpText.enabled = true;
        // Raises the jump force from 650 to 1000. ResetPowerUp restores 650 after waits totalling
        // 2.4 seconds.
        _jumpForce = 1000;
        StartCoroutine(ResetPowerUp());
    }

    private void LadderFixation()
    {
        // A 0.1 dead zone on the smoothed vertical axis means standing at the ladder does not
        // attach the player.
        if (CanClimb == true && Mathf.Abs(Input.GetAxis("Vertical")) > 0.1f)
        {
            _animator.SetBool("Climbing", true);
            _animator.SetBool("Falling", false);
            _animator.SetBool("Jumping", false);
            _rigidBody2D.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
            // Snaps x to the ladder from the last complete-piece trigger, and freezes X with
            // gravity 0 so the player hangs in place.
            transform.position = new(Ladder.transform.position.x, _rigidBody2D.position.y);
            _rigidBody2D.gravityScale = 0;
        }
    }

    private void Climb()
    {
        if (Input.GetButtonDown("Jump"))
        {
            // Undoes the constraints and gravity that LadderFixation set before jumping off.
            _rigidBody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
            CanClimb = false;
            _animator.SetBool("Climbing", false);
            _rigidBody2D.gravityScale = _normalGravity;
            _animator.speed = 1;
            Jump();
            return;
        }

        float climbDirection = Input.GetAxis("Vertical");

        // TopLadder blocks climbing up and BottomLadder blocks climbing down. Speed is 3 times the
        // axis value, so full up input gives 3 units per second.
        if (climbDirection > 0.1f && TopLadder == false)
        {
            _rigidBody2D.velocity = new(0, climbDirection * _climbSpeed);
            _animator.speed = 1;
        }
        else if (climbDirection < -0.1f && BottomLadder == false)
        {
            _rigidBody2D.velocity = new(0, climbDirection * _climbSpeed);
            _animator.speed = 1;
        }
        else 
        {
            _rigidBody2D.velocity = Vector2.zero;
            // Animator speed 0 pauses the climb animation while the player holds still on the
            // ladder.
            _animator.speed = 0;
        }
    }

    private void Footstep()
    {
        _footstepsSound.Play();
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.TryGetComponent(out Bullet bullet))
        {
            // A bullet's Parent is its shooter, so the player's own bullets never hurt it.
            if (bullet.Parent != gameObject)
            {
                ReceiveDamage();
            }
        }

        if (collider.CompareTag("Finish"))
        {
            // Needs at least 25 coins; with fewer, the notice shows for 5 seconds.
            if (Coins >= 25)
            {
                SceneManager.LoadScene(1);
            }
            else
            {
                StartCoroutine(ResetText());
            }
        }

        // At full health a HitPoint pickup is left in place. Returning here also skips the checks
        // below for this collider.
        if (collider.CompareTag("HitPoint") && HP == 5)
        {
            return;
        }
        
        if (collider.TryGetComponent(out CollectableItems item))
        {
            item.PickUpEvent();
        }

        if (collider.CompareTag("DeathZone"))
        {
            if (_saveSystem.CanSave)
            {
                SceneManager.LoadScene(0);
            }
            else 
            {
                _saveSystem.Load();
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.TryGetComponent(out EnemiesController enemy))
        {
            // Reads the first contact point, which every collision has.
            var contact = other.contacts[0];

            // The normal's y reaches 1 only for a straight vertical contact. Any tilted contact
            // counts as a side hit and damages the player.
            if (contact.normal.y >= 1)
            {
                enemy.JumpedOn();
                // Bounces off the stomped enemy with a normal jump.
                Jump();
            }
            else
            {
                ReceiveDamage();
            }
        }

        if (other.gameObject.layer.Equals(10))
        {
            ReceiveDamage();
        }

        if (other.gameObject.layer.Equals(9))
        {
            // A layer 9 object carries the player as a child until OnCollisionExit2D clears the
            // parent.
            transform.parent = other.transform;
        }
    }

    private void OnCollisionStay2D(Collision2D other)
    {
        // Stay fires every physics step while touching, so damage repeats for as long as the
        // contact lasts.
        if (other.gameObject.TryGetComponent(out EnemiesController enemy))
        {
            ReceiveDamage();
        }

        if (other.gameObject.layer.Equals(10))
        {
            ReceiveDamage();
        }
    }

    private void OnCollisionExit2D(Collision2D other)
    {
        if (other.gameObject.layer.Equals(9))
        {
            transform.parent = null;
        }
    }

    private IEnumerator ResetDmg()
    {
        // Two red-and-white blinks of 0.25 seconds per colour, one second in all, before the layer
        // ignores are lifted.
        for (int i = 0; i < 2; i++)
        {
            _spriteRenderer.color = Color.red;
            yield return new WaitForSeconds(0.25f);
            _spriteRenderer.color = Color.white;
            yield return new WaitForSeconds(0.25f);
        }

        Physics2D.IgnoreLayerCollision(3, 7, false);
        Physics2D.IgnoreLayerCollision(10, 7, false);
    }

    private void ResetDamage()
    {
        Physics2D.IgnoreLayerCollision(3, 7, false);
        Physics2D.IgnoreLayerCollision(10, 7, false);
    }

    private IEnumerator ResetText()
    {
        _notEnoughCoinsText.enabled = true;
        yield return new WaitForSeconds(5);
        _notEnoughCoinsText.enabled = false;
    }

    private IEnumerator ResetIntroductionText()
    {
        // The intro text follows the player via TextFollow and hides after 8 seconds.
        yield return new WaitForSeconds(8);
        _introduction.enabled = false;
    }

    private IEnumerator ResetPowerUp()
    {
        // Magenta for 1.5 seconds, then three quick white-magenta flickers of 0.15 seconds. The
        // jump force and notice reset at the end.
        _spriteRenderer.color = Color.magenta;
        yield return new WaitForSeconds(1.5f);
        _spriteRenderer.color = Color.white;
        yield return new WaitForSeconds(0.15f);
        _spriteRenderer.color = Color.magenta;
        yield return new WaitForSeconds(0.15f);
        _spriteRenderer.color = Color.white;
        yield return new WaitForSeconds(0.15f);
        _spriteRenderer.color = Color.magenta;
        yield return new WaitForSeconds(0.15f);
        _spriteRenderer.color = Color.white;
        yield return new WaitForSeconds(0.15f);
        _spriteRenderer.color = Color.magenta;
        yield return new WaitForSeconds(0.15f);
        _spriteRenderer.color = Color.white;
        _jumpForce = 650;
        _jumpText.enabled = false;
    }
}
