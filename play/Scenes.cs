// The scenes of the build, in build order: each builder makes what the Unity scene file held.
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Registers every scene's builder with the engine ("Title" is build index 0).</summary>
    public static void Register()
    {
        Engine.RegisterScene("Title", Title);
        Engine.RegisterScene("Loading", Loading);
        Engine.RegisterScene("Town", Town);
        Engine.RegisterScene("Limbic", Limbic);
        Engine.RegisterScene("Credits", Credits);
        Engine.RegisterScene("ShortCredits", ShortCredits);
    }
}
