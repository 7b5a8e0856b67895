// Stand-in for FMOD's low-level API (namespace FMOD): the result code and 3D attributes that the Studio calls use.
namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }

    public struct ATTRIBUTES_3D
    {
        public UnityEngine.Vector3 position;
    }
}
