/*
 * Pairs a module name with its serialized text payload, kept in private fields that Unity's
 * serializer writes and reads.
 */
using System;

using UnityEngine;

namespace MIVEREX.SaveLoading
{
    [Serializable]
    public class ModuleSerializedData
    {
        [SerializeField] string _name;
        [SerializeField] string _serializedData;

        public string Name => _name;
        public string SerializedData => _serializedData;

        /// <summary>
        /// The payload stays null until SetSerializedData is called, and no member here changes the
        /// name after construction.
        /// </summary>
        public ModuleSerializedData(string name)
        {
            _name = name;
        }

        public void SetSerializedData(string data)
        {
            _serializedData = data;
        }
    }
}
