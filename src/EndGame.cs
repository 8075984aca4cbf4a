/*
 * Waits five seconds after the object starts, then asks the application to quit.
 */
using System.Collections;
using UnityEngine;

public class EndGame : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(Quit());
    }

    private IEnumerator Quit()
    {
        yield return new WaitForSeconds(5);

        Application.Quit();
    }
}
