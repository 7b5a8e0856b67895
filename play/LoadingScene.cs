// Scene "Loading": the Loading component, which loads the target scene.
public static partial class Scenes
{
    public static void Loading()
    {
        Make.Obj("Loading").AddComponent<Loading>();
    }
}
