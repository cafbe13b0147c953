using UnityEngine;

// The start: plays the engine's part and starts the app.
static class Program
{
    static void Main(string[] args)
    {
        Debug.Log("start");
    }
}
