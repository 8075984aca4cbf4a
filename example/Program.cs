/*
 * Each input line becomes a set of held keys and a number of host frames, after which Screen
 * reports the time, player position, active hearts, enabled texts and sprites near the camera.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays the level from standard input: each line is an optional frame count and the names of the
/// keys held for those frames; after each line one line tells what the screen shows.
/// </summary>
public static class Program
{
    private static bool _quit;

    public static void Main()
    {
        Application.quitting += () => _quit = true;
        Level.Register();
        // LoadScene only marks the scene as pending, and it is built on the first Step.
        SceneManager.LoadScene(0);
        string line;
        while (!_quit && (line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A leading number sets the frame count, so "30 RightArrow Space" holds both keys for
            // 30 frames. A line without a number, or an empty one, steps a single frame.
            int frames = words.Length > 0 && int.TryParse(words[0], out int count) ? count : 1;
            // Every other word must name a KeyCode, or Enum.Parse throws. The held set replaces
            // the previous one, so a key on two consecutive lines stays held and is not pressed
            // again.
            Frames.Hold(words.Where(w => !int.TryParse(w, out _)).Select(Enum.Parse<KeyCode>).ToArray());
            for (int i = 0; i < frames && !_quit; i++)
            {
                Frames.Step();
            }
            Console.WriteLine(Screen());
        }
        Console.WriteLine(_quit ? "The game quit." : "End of input.");
    }

    private static string Screen()
    {
        var player = UnityEngine.Object.FindObjectsOfType<Player>().FirstOrDefault();
        if (player == null)
        {
            return $"{Time.time:F2}s  end scene";
        }
        var view = Camera.main.transform.position;
        var hearts = LivesBar.SingletonInstance.transform;
        int shown = Enumerable.Range(0, hearts.childCount).Count(i => hearts.GetChild(i).gameObject.activeSelf);
        var texts = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.enabled).Select(t => $"{t.gameObject.name} \"{t.text}\"");
        var seen = UnityEngine.Object.FindObjectsOfType<SpriteRenderer>()
            .Where(s => s.gameObject != player.gameObject && Math.Abs(s.transform.position.x - view.x) <= 9 && Math.Abs(s.transform.position.y - view.y) <= 5)
            .Select(s => $"{s.gameObject.name} {At(s.transform.position)}");
        return $"{Time.time:F2}s  player {At(player.transform.position)}  hearts {shown}  | {string.Join(", ", texts)} | {string.Join(", ", seen)}";
    }

    private static string At(Vector3 position)
    {
        return $"({position.x:F1}, {position.y:F1})";
    }
}
