using System.Xml.Serialization;

namespace PixelCrushers.DialogueSystem.ChatMapper
{

    /// <summary>
    /// A Chat Mapper template field.
    /// </summary>
    public class Field
    {

        /// <summary>
        /// Read from the XML attribute "Hint", not from a child element.
        /// </summary>
        [XmlAttribute("Hint")]
        public string Hint;

        /// <summary>
        /// With no Xml attribute, XmlSerializer maps this to a child element named Title.
        /// </summary>
        public string Title;

        public string Value;

        [XmlAttribute("Type")]
        public string Type;

    }

}
