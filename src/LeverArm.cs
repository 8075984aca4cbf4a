/*
 * Switch that starts a MovingPlatform. Pressing E within 1 unit horizontally of the player swaps
 * in the on sprite and sets the platform's SpeedX to 2.5. The shown sprite itself serves as the on
 * state.
 */
using TMPro;
using UnityEngine;

public class LeverArm : MonoBehaviour
{
    [SerializeField] private Sprite _isOnSprite;
    [SerializeField] private MovingPlatform _platform;

    private TextMeshProUGUI _pressE;
    private SpriteRenderer _spriteRenderer;
    private Transform _player;

    private void Start()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _player = Player.SingletonInstance.transform;
        _pressE = GetComponentInChildren<TextMeshProUGUI>();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.E) && Mathf.Abs(transform.position.x - _player.position.x) <= 1)
        {
            _spriteRenderer.sprite = _isOnSprite;
            _platform.SpeedX = 2.5f;
            _pressE.enabled = false;
        }

        // The prompt shows within 1.5 units, and only while the on sprite is not showing, so it
        // stays hidden once the lever is used.
        _pressE.enabled = _spriteRenderer.sprite != _isOnSprite && Mathf.Abs(transform.position.x - _player.position.x) <= 1.5f;
    }
}
