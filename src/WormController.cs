/*
 * Runs a worm that turns to face its target every frame and fires a tinted bullet every two
 * seconds in the direction it faces.
 */
using UnityEngine;

public class WormController : EnemiesController
{
    private const float _shootRate = 2f;
    [SerializeField] private Color _bulletColor = default;

    [SerializeField] private Sprite _bulletSprite = default;

    private Bullet _bullet;

    [SerializeField] private AudioSource _shootSound;

    protected override void Start()
    {
        base.Start();

        // Shoot is called by name, first after two seconds, so _bullet is loaded before it is
        // needed.
        InvokeRepeating("Shoot", _shootRate, _shootRate);

        _bullet = Resources.Load<Bullet>("Bullet");
    }

    // Turning the worm toward the player when the player arrive
    private void Update()
    {
        if (Target.transform.position.x > transform.position.x)
        {
            _SpriteRenderer.flipX = true;
        }
        else
            _SpriteRenderer.flipX = false;
    }
    
    private void Shoot()
    {
        _shootSound.Play();         // Play sound

        Vector3 position = transform.position;
        position.y += 0.2f;

        Bullet newBullet = Instantiate(_bullet, position, _bullet.transform.rotation);
        newBullet.Parent = gameObject;
        // flipX is true when the target is to the right, so the bullet flies along +right there
        // and along -right otherwise.
        newBullet.Direction = newBullet.transform.right * (_SpriteRenderer.flipX ? 1f : -1);
        newBullet.SpriteRenderer.sprite = _bulletSprite;
        newBullet.Color = _bulletColor;
    }
}
