// Stand-in for FMOD's low-level API (namespace FMOD): the 3D attributes that the Studio calls take.
namespace FMOD
{
    // Only passed on: nothing plays in space here.
    public struct ATTRIBUTES_3D { }
}
