using ALVETRO;

namespace MIVEREX.Destroyables
{
    /// <summary>
    /// Runtime state of one destroyable object.
    /// </summary>
    public class DestroyableState
    {
        public GUID ID { get; set; }
        public DestroyableType Type { get; set; }
        public int HitsTaken { get; set; }
        public bool IsDestroyed { get; set; }
        public float RespawnTimeLeft { get; set; }
    }
}
