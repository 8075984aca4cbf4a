/*
 * Plays the pickup sound and the "PickUp" animator trigger, then raises one Player counter chosen
 * by this object's tag. A "JumpUp" tag starts the jump power-up instead. Player.OnTriggerEnter2D
 * calls PickUpEvent.
 */
using UnityEngine;

public class CollectableItems : MonoBehaviour
{
    private Animator _animator;
    private AudioSource _audioSource;
    private Player _player;

    private void Start()
    {
        _player = Player.SingletonInstance;
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
    }

    public void PickUpEvent()
    {
        _audioSource.Play();
        _animator.SetTrigger("PickUp");

        if (gameObject.CompareTag("Coin"))
        {
            _player.Coins++;
        }

        if (gameObject.CompareTag("Ammo"))
        {
            _player.Ammoes++;
        }

        if (gameObject.CompareTag("HitPoint"))
        {
            // Writes the field directly, so the HP setter's cap of 5 is not applied here; Player
            // skips this pickup when HP is already 5.
            _player.HitPoint++;
        }

        if (gameObject.CompareTag("JumpUp"))
        {
            _player.PowerUpEvent();
        }
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
