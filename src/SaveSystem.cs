using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// Checkpoint trigger that writes the player's position, hit points and ammo as JSON, once per
/// checkpoint per scene load.
/// </summary>
public class SaveSystem : MonoBehaviour
{
    public static SaveSystem SingletonInstance { get; private set; }    // Singleton pattern to use everywhere

    [SerializeField] TextMeshProUGUI _saveText;                            // The text of save
    
    string _savePath;                                                   // Path to save file
    SaveData _savedData = new SaveData();                               // Object for datas saving
    Player _player;                                                     // Reference to player
    public bool CanSave;                                                // Param to designer if can we save

    AudioSource _saveSound;

    [System.Serializable]
    public class SaveData
    {
        // With what params we will work
        public Vector2 Position;
        public int HP;
        public int Ammoes;
    }

    private void Awake()
    {
        // Set in Awake so other scripts can reach it in their Start. The last instance to wake
        // replaces earlier ones.
        SingletonInstance = this;
    }

    private void Start()
    {
        Cursor.visible = false;
        CanSave = true;                                                 // Grant the permission to save
        // Read in Start because Player.SingletonInstance must already be assigned in the player's
        // Awake.
        _player = Player.SingletonInstance;                             // Attach player at a time

        // persistentDataPath survives between sessions, so every checkpoint shares this one file
        // and the latest save overwrites the previous one.
        _savePath = Application.persistentDataPath + "/SaveGame.data";  // With this instruction we can found save file and unity creates it

        _saveSound = GetComponent<AudioSource>();

    }
    private void Save()      // Start save
    {
        // Only x and y are stored; on load z becomes 0.
        _savedData.Position = _player.gameObject.transform.position;                // Save the position of transform player
        _savedData.HP = _player.HitPoint;                                           // Save player's hit point
        _savedData.Ammoes = _player.Ammoes;                                         // Save player's amountOfAmmo
        var saving = JsonUtility.ToJson(_savedData);                                // Write all the datas
        File.WriteAllText(_savePath, saving);
    }

    public void Load()  // Start load
    {
        // With no save file nothing changes, so the player keeps the current values.
        if (File.Exists(_savePath))
        {
            var loading = JsonUtility.FromJson<SaveData>(File.ReadAllText(_savePath));  // Read the datas

            _player.transform.position = loading.Position;                              // Load the position of transform player
            _player.HitPoint = loading.HP;                                              // Load player's hit point
            _player.Ammoes = loading.Ammoes;                                            // Load player's amountOfAmmo
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)   // When player arrive on a specific point -> thus we can save
    {
        if (collision.TryGetComponent<Player>(out Player player))
        {
            if(CanSave)
            {
                _saveText.enabled = true;   // Display the save's text

                _saveSound.Play();          // Play audio

                Save();                     // Save everything

                // Cleared before the coroutine so staying in or re-entering the trigger cannot
                // save again.
                CanSave = false;            // Remove saving's permission

                StartCoroutine(TextRemove());
            }
        }
    }

    // Method to handle text during 3 seconds
    private System.Collections.IEnumerator TextRemove()
    {
        // Real scaled time; with Time.timeScale at 0 the text stays shown.
        yield return new WaitForSeconds(3);

        _saveText.enabled = false;
    }
}
