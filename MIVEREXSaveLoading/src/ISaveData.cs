namespace MIVEREX.SaveLoading
{
    /// <summary>
    /// Marker for a module's save data. Implementers are [Serializable] classes with fields that
    /// JsonUtility writes (no properties, no dictionaries).
    /// </summary>
    public interface ISaveData { }
}
